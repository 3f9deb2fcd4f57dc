/*
 * A startup rule that shows the onboarding pager view when the user allowed it. It matches on the
 * user setting that OnboardingRule.OnClose stores. It clears that setting before showing the view,
 * so a later evaluation does not match again.
 */
using System.Threading.Tasks;
using Gandalf.ViewModels.OnBoarding;
using Persistence;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class OnBoardingViewPagerViewRule : ShowViewRuleAsync<OnBoardingViewPagerViewModel, bool>, IExecuteOnce
    {
        private readonly IPersistenceManager _persistenceManager;

        public OnBoardingViewPagerViewRule(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager;
        }

        public override bool ShowInDemoMode => true;

        public override Task<bool> IsMatchAsync()
        {
            return Task.FromResult(_persistenceManager.GetUserSettingAsBool("settings.oboarding.isallowed"));
        }

        public override Task<bool> ExecuteAsync()
        {
            _persistenceManager.SetUserSetting("settings.oboarding.isallowed", false);

            return base.ExecuteAsync();
        }

        // IExecuteOnce
        public bool IsExecuted { get; set; }
    }
}
