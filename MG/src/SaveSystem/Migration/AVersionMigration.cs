/*
 * Base for migrations tied to a target Version that subclasses supply, with ID taken from the
 * concrete type name.
 */
using System;

namespace SaveSystem.Migration
{
    public abstract class AVersionMigration : IVersionMigration
    {
        public abstract Version Version { get; }
        public abstract bool Migrate(SaveFileController saveFileController);

        #region Utility

        public string ID => this.GetType().Name;

        #endregion
    }
}
