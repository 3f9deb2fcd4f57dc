using Android.App;
using Android.Content.PM;
using MvvmCross.Droid.Views;

namespace Gandalf.Droid
{
    /// <summary>
    /// The launcher: shows the splash layout while the setup runs, then starts the app through
    /// its IMvxAppStart.
    /// </summary>
    [Activity(MainLauncher = true, NoHistory = true, Theme = "@style/DarkTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen() : base(Resource.Layout.splash_screen)
        {
        }
    }
}
