/*
 * Startup rule that shows the terms view when the terms are not accepted, clearing any earlier
 * decision first. It delays its close when another view model was already on screen.
 */
using System.Threading;
using System.Threading.Tasks;
using Gandalf.Extensions;
using Gandalf.Managers.TermsManager;
using Gandalf.ViewModels.Terms;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class TermsRule : ShowViewRuleAsync<TermsViewModel, bool>
    {
        private readonly ITermsManager _termsManager;
        private readonly IGNPresenter _presenter;
        private bool _isViewModelShowing;

        public TermsRule(ITermsManager termsManager, IGNPresenter presenter)
        {
            _termsManager = termsManager;
            _presenter = presenter;
        }

        public override bool ShowInDemoMode => false;

        public override Task<bool> IsMatchAsync()
        {
            // Matches both when the terms were declined and when no decision is stored.
            return Task.FromResult(!_termsManager.IsTermsAccepted());
        }

        public override Task<bool> ExecuteAsync()
        {
            // Recorded before the terms view is shown, so it reflects the screen as it was before
            // this rule.
            _isViewModelShowing = _presenter.CurrentShownViewModel != null;
            _termsManager.ResetTerms();

            return base.ExecuteAsync();
        }

        protected override void OnClose(bool result)
        {
            if (!_isViewModelShowing)
            {
                base.OnClose(result);
                return;
            }

            // Waits at most WAIT_TIME (2000 ms) for the active screen to change. The continuation
            // runs on any outcome of that wait (finished, cancelled or faulted), so base.OnClose
            // is still called.
            var cts = new CancellationTokenSource(WAIT_TIME);
            _presenter.WaitForActiveScreenChange(cts.Token).ContinueWith(_ =>
            {
                base.OnClose(result);
            });
        }

        private const int WAIT_TIME = 2 * 1000; // (ms)
    }
}
