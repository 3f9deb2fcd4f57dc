/*
 * A startup rule that always matches, is allowed in demo mode and exposes IsExecuted through
 * IExecuteOnce. Executing it runs the migration manager synchronously and reports success, and a
 * null migration manager is rejected at construction.
 */
using System;
using System.Threading.Tasks;
using Gandalf.Migration;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class MigrationRule : IRuleAsync, IExecuteOnce
    {
        private readonly IMigrationManager _migrationManager;

        public MigrationRule(IMigrationManager migrationManager)
        {
            _migrationManager = migrationManager
                ?? throw new ArgumentNullException(nameof(migrationManager));
        }

        public bool ShowInDemoMode => true;

        public Task<bool> IsMatchAsync()
        {
            return Task.FromResult(true);
        }

        public Task<bool> ExecuteAsync()
        {
            _migrationManager.Execute();
            return Task.FromResult(true);
        }

        // IExecuteOnce
        public bool IsExecuted { get; set; }
    }
}
