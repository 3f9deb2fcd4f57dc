/*
 * A startup rule that matches when NeedsMainScreenRule recorded that no view model was showing. It
 * then navigates to MainViewModel and waits, with no cancellation token, until the presenter
 * reports the main screen.
 */
using System.Threading;
using System.Threading.Tasks;
using Gandalf.Extensions;
using Gandalf.ViewModels;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class MainScreenRule : IRuleAsync
    {
        private readonly IGNPresenter _presenter;

        public MainScreenRule(IGNPresenter presenter)
        {
            _presenter = presenter;
        }

        public bool ShowInDemoMode => true;

        public Task<bool> IsMatchAsync()
        {
            // Reads the static flag that NeedsMainScreenRule sets during its own execution.
            return Task.FromResult(NeedsMainScreenRule.ShowMainScreen);
        }

        public async Task<bool> ExecuteAsync()
        {
            NavigationHelper.ShowViewModel<MainViewModel>();
            await _presenter.WaitForMainScreen(CancellationToken.None);
            return true;
        }
    }
}
