// Stand-in for MvvmCross 5.1 (not served): the launch screen that starts the app.
using Android.App;
using Android.OS;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;

namespace MvvmCross.Droid.Views
{
    /// <summary>
    /// Runs the setup (once per process) when created, shows its layout if it has one, and each
    /// time it comes to the front starts the app through its IMvxAppStart.
    /// </summary>
    public abstract class MvxSplashScreenActivity : Activity
    {
        protected const int NoContent = 0;

        private readonly int _resourceId;

        protected MvxSplashScreenActivity(int resourceId = NoContent)
        {
            _resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            base.OnCreate(bundle);
            if (_resourceId != NoContent)
            {
                SetContentView(_resourceId);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            MvxAndroidLifetimeMonitor.Instance.OnTop(this);
            TriggerFirstNavigate();
        }

        protected virtual void TriggerFirstNavigate()
        {
            Mvx.Resolve<IMvxAppStart>().Start();
        }
    }
}
