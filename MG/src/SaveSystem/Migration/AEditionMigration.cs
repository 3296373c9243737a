/*
 * Base for migrations that convert a save between editions; ID is the concrete subclass's type
 * name.
 */
namespace SaveSystem.Migration
{
    public abstract class AEditionMigration : IEditionMigration
    {
        public abstract bool Migrate(SaveFileController saveFileController);

        #region Utility
        public string ID => this.GetType().Name;

        public EditionType FromEdition { get; }
        public EditionType ToEdition { get; }

        #endregion
    }
}
