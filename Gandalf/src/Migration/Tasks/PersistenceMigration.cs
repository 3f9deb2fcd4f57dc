/*
 * Runs the persistence manager's own migration, with a filter that returns true for every
 * argument, but only when the manager implements IPersistenceMigration.
 */
using Persistence;
using Persistence.Migration;

namespace Gandalf.Migration.Tasks
{
    public class PersistenceMigration : IMigrationTask
    {
        private IPersistenceManager _persistenceManager;
        public PersistenceMigration(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager;
        }

        public void Execute()
        {
            (_persistenceManager as IPersistenceMigration).MigratePersistenceManager(e => true);
        }

        public bool IsApplicable()
        {
            // This type check guards the cast in Execute, which would otherwise call through a
            // null reference.
            return _persistenceManager is IPersistenceMigration;
        }
    }
}
