/*
 * A startup rule that shows the What's New pager when the answer from the What's New dialog has
 * set WhatsNewDialogRule's static flag. ExecuteAsync first registers the screen as shown through
 * the use case, then defers to ShowViewRuleAsync to display the pager and wait for it.
 */
using System.Threading.Tasks;
using Gandalf.ViewModels.WhatsNew;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class WhatsNewViewPagerViewRule : ShowViewRuleAsync<WhatsNewViewPagerViewModel, bool>, IExecuteOnce
    {
        private readonly IRegisterShownWhatsNewScreenUseCase _registerShownWhatsNewScreenUseCase;

        public WhatsNewViewPagerViewRule(IRegisterShownWhatsNewScreenUseCase registerShownWhatsNewScreenUseCase)
        {
            _registerShownWhatsNewScreenUseCase = registerShownWhatsNewScreenUseCase;
        }

        public override bool ShowInDemoMode => true;

        public override Task<bool> IsMatchAsync()
        {
            return Task.FromResult(WhatsNewDialogRule.ShowWhatsNewPagerView);
        }

        public override Task<bool> ExecuteAsync()
        {
            _registerShownWhatsNewScreenUseCase.Execute();
            return base.ExecuteAsync();
        }

        // IExecuteOnce
        public bool IsExecuted { get; set; }
    }
}
