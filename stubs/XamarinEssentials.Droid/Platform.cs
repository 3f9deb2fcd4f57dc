// Stand-in for Xamarin.Essentials, Android part (served 1.8.1 throws on this platform): start-up and permission results.
using Android.App;
using Android.Content.PM;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The stand-in keeps nothing of the application, and answers permission requests at once
    /// (see Permissions), so no request waits for the activity's results.
    /// </summary>
    public static class Platform
    {
        public static void Init(Application application)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
