/*
 * A startup rule that shows the onboarding prompt dialog and records the user's answer.
 * IsMatchAsync declines when the prompt was already shown, VoIP is bound, installations are
 * ongoing, or the entry flow is unfinished outside demo mode. The first evaluation that passes
 * those checks only sets the allow flag and declines, so the dialog appears from the next
 * evaluation on.
 */
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.Managers.VoipManager;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using MvvmCross.Core.ViewModels;
using Persistence;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class OnboardingRule : ShowViewRuleAsync<OnboardingDialog, bool>
    {
        private readonly IPersistenceManager _persistenceManager;
        private readonly IVoipManager _voipManager;

        public OnboardingRule(IPersistenceManager persistenceManager, IVoipManager voipManager)
        {
            _persistenceManager = persistenceManager;
            _voipManager = voipManager;
        }

        public override bool ShowInDemoMode => true;

        public override Task<bool> IsMatchAsync()
        {
            if (_persistenceManager.GetUserSettingAsBool("settings.oboarding.prompt.shown"))
            {
                return Task.FromResult(false);
            }
            if (_voipManager.IsBound)
            {
                return Task.FromResult(false);
            }

            if (ROSCacheHelper.HasOngoingInstallations())
            {
                return Task.FromResult(false);
            }

            if (!DemoModeHelper.IsInDemoMode && !_persistenceManager.GetUserSettingAsBool("settings.entry.flow.completed"))
            {
                return Task.FromResult(false);
            }

            // The first pass sets the flag and returns false; the next evaluation under the same
            // conditions returns true.
            if (!_persistenceManager.GetUserSettingAsBool("settings.onboarding.prompt.isallowed"))
            {
                _persistenceManager.SetUserSetting("settings.onboarding.prompt.isallowed", true);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        protected override void OnClose(bool result)
        {
            // Persist yes/no answer for shared usage from other places
            _persistenceManager.SetUserSetting("settings.oboarding.isallowed", result);
            _persistenceManager.SetUserSetting("settings.oboarding.prompt.shown", true);

            base.OnClose(result);
        }
    }
}
