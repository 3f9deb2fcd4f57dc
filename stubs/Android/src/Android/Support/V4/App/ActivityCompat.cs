// Stand-in for the Android support library (not served): Android.Support.V4.App.ActivityCompat, activity calls across API levels.
using Android.App;

namespace Android.Support.V4.App
{
    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);

        /// <summary>
        /// The host has no user who could have refused before, so there is nothing to explain.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
    }
}
