using System.Threading.Tasks;

namespace Gandalf.Managers.StartupManager.Rules
{
    /// <summary>
    /// Always matches; records whether no view is on screen so MainScreenRule knows whether to open
    /// the main screen.
    /// </summary>
    public class NeedsMainScreenRule : IRuleAsync
    {
        /// <summary>
        /// Used as intermediate state saved during Startup, 
        /// ProvideMainActivityIntentCommand gets the state and launches main activity when ShowMainScreen is true.
        /// </summary>
        public static bool ShowMainScreen;
        private readonly IGNPresenter _presenter;

        public NeedsMainScreenRule(IGNPresenter presenter)
        {
            _presenter = presenter;
        }

        public bool ShowInDemoMode => true;

        public Task<bool> IsMatchAsync()
        {
            return Task.FromResult(true);
        }

        public Task<bool> ExecuteAsync()
        {
            // True only when the presenter has no current view model.
            ShowMainScreen = _presenter.CurrentShownViewModel == null;
            return Task.FromResult(true);
        }
    }
}
