/*
 * A startup rule that shows the What's New dialog when the use case reports ShowWhatsNew, and
 * stores the dialog's answer in a static flag. WhatsNewViewPagerViewRule reads that flag to decide
 * whether the pager follows. Constructing this rule resets the flag to false.
 */
using System.Threading.Tasks;
using Gandalf.ViewModels;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class WhatsNewDialogRule : ShowViewRuleAsync<WhatsNewDialog, bool>, IExecuteOnce
    {
        private readonly IGetWhatsNewUseCase _getWhatsNewUseCase;
        public static bool ShowWhatsNewPagerView;

        public WhatsNewDialogRule(IGetWhatsNewUseCase getWhatsNewUseCase)
        {
            ShowWhatsNewPagerView = false;
            _getWhatsNewUseCase = getWhatsNewUseCase;
        }

        public override bool ShowInDemoMode => true;

        public override Task<bool> IsMatchAsync()
        {
            return Task.FromResult(_getWhatsNewUseCase.Execute().ShowWhatsNew);
        }

        protected override void OnClose(bool result)
        {
            ShowWhatsNewPagerView = result;
            base.OnClose(result);
        }

        public bool IsExecuted { get; set; }
    }
}
