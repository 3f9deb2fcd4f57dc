/*
 * Serves as the MvvmCross app start and hands all startup work, whatever hint is passed, to the
 * injected app state manager.
 */
using MvvmCross.Core.ViewModels;
using Model.Managers;


namespace Gandalf
{
	public class AppStart : MvxNavigatingObject, IMvxAppStart
	{
        private readonly IAppStateManager _appStateManager;

	    public AppStart(IAppStateManager appStateManager)
        {
            _appStateManager = appStateManager;
        }

        public void Start(object hint = null)
        {
            _appStateManager.OnStart();
        }
    }
}
