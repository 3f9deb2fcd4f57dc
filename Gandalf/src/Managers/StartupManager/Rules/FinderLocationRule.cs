using System.Threading.Tasks;
using Gandalf.Location;
using MvvmCross.Platform;

namespace Gandalf.Managers.StartupManager.Rules
{
    /// <summary>
    /// Rule that sets up the location on Gandalf startup, this ensures that notifications
    /// are delivered for finder popup even while the app is not running.
    /// </summary>
    public class FinderLocationRule : IRuleAsync, IExecuteOnce
    {
        /// <summary>
        /// Skipped in demo mode, so no location manager is created there.
        /// </summary>
        public bool ShowInDemoMode => false;

        public Task<bool> IsMatchAsync()
        {
            return Task.FromResult(true);
        }

        public Task<bool> ExecuteAsync()
        {
            // Resolving the manager is the whole effect; the instance is discarded, and setup
            // relies on its construction by the container.
            Mvx.Resolve<FinderLocationManager>();

            return Task.FromResult(true);
        }

        // IExecuteOnce
        public bool IsExecuted { get; set; }
    }
}
