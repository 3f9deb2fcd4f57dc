/*
 * Startup rule that shows the DemoModeFeatureAvailability view once while in demo mode, with
 * persistence recording whether it has been shown.
 */
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.Extensions;
using Gandalf.ViewModels;
using Persistence;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class DemoModeFeatureAvailabilityRule : ShowViewRuleAsync<DemoModeFeatureAvailability, bool>
    {
        private readonly IPersistenceManager _persistenceManager;

        public DemoModeFeatureAvailabilityRule(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager;
        }

        /// <summary>
        /// Without this, StartupManager would skip the rule whenever the hearing model is in demo
        /// mode.
        /// </summary>
        public override bool ShowInDemoMode => true;

        public override Task<bool> IsMatchAsync()
        {
            return Task.FromResult(DemoModeHelper.IsInDemoMode && !_persistenceManager.HasShownPricePointDifferentiation());
        }

        public override Task<bool> ExecuteAsync()
        {
            // Marked as shown before the view opens, so it is not offered again even if this run
            // is interrupted.
            _persistenceManager.SetShownPricePointDifferentiation(true);

            return base.ExecuteAsync();
        }
    }
}
