/*
 * Brings a loaded save up to the running client in two stages. First, if the client version
 * differs from the save's version, each registered version migration newer than the save runs in
 * ascending order. Then, if the edition differs, one migration for that exact edition pair runs.
 * After each stage succeeds, the save is stamped with the client's value and written. Any failing
 * migration stops the process and returns false before that stage is stamped. WasMigratedLastTime
 * reports whether any migration actually ran during the most recent call.
 */
using System;
using System.Collections.Generic;
using SaveSystem;

namespace SaveSystem.Migration
{
    public static class MigrationController
    {
        /// <summary>
        /// Reset at the start of every Migrate call and set once any single migration succeeds.
        /// </summary>
        private static bool _wasMigratedLastTime;
        
        public static bool WasMigratedLastTime
        {
            get { return _wasMigratedLastTime; }
        }

        /// <summary>
        /// Sorts ascending by Version so older steps run before newer ones. A null argument or the
        /// same instance compares as equal.
        /// </summary>
        private class MigrationComparer : IComparer<IVersionMigration> //used to sort order of version migrations
        {
            public int Compare(IVersionMigration x, IVersionMigration y)
            {
                if (x == null || y == null || x == y)
                {
                    return 0;
                }
                return x.Version > y.Version ? 1 : -1;
            }
        }

        #region Migrate

        internal static bool Migrate(SaveFileController saveFileController)
        {
            _wasMigratedLastTime = false;
            var saveVersion = saveFileController.Version;
            var saveEdition = saveFileController.Edition;
            // The System.Version constructor throws if Application.version is not a dotted numeric
            // string.
            var clientVersion = new Version(UnityEngine.Application.version);
            var clientEdition = EditionManager.Instance.CurrentEdition;

            // This runs whenever the versions differ, in either direction.
            if (clientVersion != saveVersion)
            {
                if (!MigrateVersion(saveFileController, saveVersion, clientVersion))
                {
                    return false;
                }

                // The save is stamped and saved only after every version step succeeds. A failure
                // leaves the stored version unchanged and skips the edition stage entirely.
                saveFileController.UpdateVersion();
                saveFileController.Save();
            }

            // Edition migration runs after version migration, so it always sees a save already at
            // the client version.
            if (clientEdition != saveEdition)
            {
                if (!MigrateEdition(saveFileController, saveEdition, clientEdition))
                {
                    return false;
                }

                saveFileController.UpdateEdition();
                saveFileController.Save();
            }

            return true;
        }

        #region Version

        private static bool MigrateVersion(SaveFileController saveFileController, Version saveVersion,
            Version clientVersion)
        {
            // The property builds a fresh list on every access, so sorting it here affects nothing
            // else.
            var list = VersionMigrationsList;

            list.Sort(new MigrationComparer());
            foreach (var versionMigration in list)
            {
                // Only steps newer than the save run. For example, with a save at 1.2 and steps at
                // 1.0, 1.3 and 2.0, step 1.3 runs and then 2.0.
                if (versionMigration.Version <= saveVersion)
                {
                    continue;
                }

                Log.Info(Log.LogType.All, "Migration by version " + versionMigration.ID);
                // The first failure ends the chain. Steps already applied stay applied to the
                // controller's data.
                if (!versionMigration.Migrate(saveFileController))
                {
                    Log.Error(Log.LogType.All, "Migration by version " + versionMigration.ID + " failed!");
                    return false;
                }

                _wasMigratedLastTime = true;
                Log.Info(Log.LogType.All, "Migration by version " + versionMigration.ID + " complete");
            }

            return true;
        }

        private static List<IVersionMigration> VersionMigrationsList
        {
            get
            {
                return new List<IVersionMigration>
                {
                    new From_0_to_Actual(),
                };
            }
        }

        #endregion

        #region Edition

        private static bool MigrateEdition(SaveFileController saveFileController, EditionType saveEdition,
            EditionType clientEdition)
        {
            // Only a single direct FromEdition→ToEdition match is used, with no chaining through
            // intermediate editions. If no match exists, the method still returns true, so Migrate
            // stamps the new edition without changing any data.
            var migration = EditionMigrationsList.Find(m => m.FromEdition == saveEdition && m.ToEdition == clientEdition);
            if (migration != null)
            {
                Log.Info(Log.LogType.All, "Migration by edition " + migration.ID + " started");
                if (!migration.Migrate(saveFileController))
                {
                    Log.Error(Log.LogType.All, "Migration by edition " + migration.ID + " failed!");
                    return false;
                }

                _wasMigratedLastTime = true;
                Log.Info(Log.LogType.All, "Migration by edition " + migration.ID + " complete");
            }

            return true;
        }

        private static List<IEditionMigration> EditionMigrationsList
        {
            get
            {
                // The list is empty, so Find returns null and MigrateEdition only reports success.
                return new List<IEditionMigration>();
            }
        }

        #endregion

        #endregion
    }
}
