// Stand-in for Plugin.Permissions v3, Android part (not served): the activity's permission results.
using Android.Content.PM;

namespace Plugin.Permissions
{
    public static class PermissionsImplementationDroid
    {
        /// <summary>
        /// The stand-in answers each request at once, so no request waits for these results.
        /// </summary>
        public static void OnRequestPermissionsResult(this PermissionsImplementation permissions, int requestCode, string[] names, Permission[] grantResults)
        {
        }
    }
}
