/*
 * Calls the startup manager's Start whenever the app state manager reports a change in activity or
 * focus.
 */
using Gandalf.Managers;
using Model.Managers;

namespace Gandalf.Services
{
    public class StartupService : IStartupService
    {
        private readonly IStartupManager _startupManager;
        private readonly IAppStateManager _appStateManager;

        public StartupService(IStartupManager startupManager, IAppStateManager appStateManager)
        {
            this._startupManager = startupManager;
            this._appStateManager = appStateManager;
            this._appStateManager.AppStateChanged += AppStateChanged;
        }

        private void AppStateChanged(object sender, AppStateChangedEventArgs e)
        {
            // Either direction triggers Start, losing focus as well as gaining it; a change to
            // neither flag is ignored.
            if (e.IsAppActiveChanged || e.IsAppFocusedChanged)
            {
                this._startupManager.Start();
            }
        }

    }
}
