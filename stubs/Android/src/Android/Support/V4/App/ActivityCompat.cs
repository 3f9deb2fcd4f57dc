// Stand-in for the Android support library (not served): Android.Support.V4.App.ActivityCompat, activity calls across API levels.
using Android.App;

namespace Android.Support.V4.App
{
    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);

        /// <summary>
        /// Whether the system would still show its prompt for a permission the app lacks: until the
        /// user has refused it twice. (Android says false before the first request too; the
        /// stand-in's prompt is there to be asked, so it says true.)
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) =>
            activity.PackageManager.CheckPermission(permission, activity.PackageName) != global::Android.Content.PM.Permission.Granted && activity.PackageManager.MayAsk(permission);
    }
}
