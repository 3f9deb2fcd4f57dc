/*
 * A startup rule that refreshes the VoIP permissions badge. It matches when tele-audiology is
 * enabled both in the brand data and in the cloud registration outside demo mode, or when the
 * test-mode user setting is on. Executing it only calls Update on the badge manager and reports
 * success. A null dependency throws at construction.
 */
using System;
using System.Threading.Tasks;
using Cloud;
using Gandalf.Managers.VoipManager;
using Gandalf.Classes;
using Model;
using static Model.CommonCheckerJSON;
using Persistence;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class LiveAssistanceBadgeRule : IRuleAsync
    {
        private readonly IVoipPermissionsBadgeManager _permissionsBadgeManager;
        private readonly ICloudManager _cloudManager;
        private readonly IPersistenceManager _persistenceManager;

        public LiveAssistanceBadgeRule(
            IVoipPermissionsBadgeManager permissionsBadgeManager,
            ICloudManager cloudManager,
            IPersistenceManager persistenceManager)
        {
            _permissionsBadgeManager = permissionsBadgeManager ?? throw new ArgumentNullException(nameof(permissionsBadgeManager));
            _cloudManager = cloudManager ?? throw new ArgumentNullException(nameof(cloudManager));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
        }

        public bool ShowInDemoMode => true;

        public Task<bool> IsMatchAsync()
        {
            // With the test-mode setting true, the rule matches even in demo mode or with
            // tele-audiology switched off.
            return Task.FromResult(
                (CommonBrandData.TeleAudiologyEnabled && _cloudManager.Register.IsTeleAudiologyEnabled && !DemoModeHelper.IsInDemoMode) ||
                _persistenceManager.GetUserSettingAsBool("testSettings.la.testModeVisible"));
        }

        public Task<bool> ExecuteAsync()
        {
            _permissionsBadgeManager.Update();
            return Task.FromResult(true);
        }
    }
}
