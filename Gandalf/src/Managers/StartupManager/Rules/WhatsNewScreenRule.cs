/*
 * A variant of the pager rule that matches on the use case's ForceWhatsNew instead of the dialog's
 * answer, so the pager can be shown without the dialog. It inherits execution, including
 * registering the shown screen.
 */
using System.Threading.Tasks;
using Gandalf.ViewModels.WhatsNew;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class WhatsNewScreenRule : WhatsNewViewPagerViewRule
    {
        private readonly IGetWhatsNewUseCase _getWhatsNewUseCase;

        public WhatsNewScreenRule(IGetWhatsNewUseCase getWhatsNewUseCase,
            IRegisterShownWhatsNewScreenUseCase registerShownWhatsNewScreenUseCase)
            : base(registerShownWhatsNewScreenUseCase)
        {
            _getWhatsNewUseCase = getWhatsNewUseCase;
        }

        public override Task<bool> IsMatchAsync()
        {
            return Task.FromResult(_getWhatsNewUseCase.Execute().ForceWhatsNew);
        }
    }
}
