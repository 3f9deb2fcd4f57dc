/*
 * Startup rule that shows the missed-call view when a missed-call timestamp setting is stored; it
 * may run in demo mode.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;
using Gandalf.ViewModels.OpenTok;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class LiveAssistanceMissedCallRule : ShowViewRuleAsync<LiveAssistanceMissedCallViewModel, bool>
    {
        const string MissedCallTimestampKey = "settings.la.missedCall.timestamp";

        readonly Persistence.IPersistenceManager _persistenceManager;

        public LiveAssistanceMissedCallRule(Persistence.IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
        }

        public override bool ShowInDemoMode => true;

        public override async Task<bool> IsMatchAsync()
        {
            // The timestamp check runs first, and the rule matches only while it isn't already
            // executing.
            return await this.ShouldShowMissedCallDialog() && !IsExecuting;
        }

        async Task<bool> ShouldShowMissedCallDialog()
        {
            // Any stored value other than string.Empty counts as a missed call. The
            // Task.FromResult wrappers mean no asynchronous work takes place.
            if (_persistenceManager.GetUserSettingAsString(MissedCallTimestampKey) != string.Empty)
            {
                return await Task.FromResult(true);
            }

            return await Task.FromResult(false);
        }
    }
}
