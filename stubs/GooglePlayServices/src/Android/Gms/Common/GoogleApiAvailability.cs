// Stand-in for Google Play services (not served): Android.Gms.Common.GoogleApiAvailability, whether Play services are there.
using Android.App;
using Android.Content;

namespace Android.Gms.Common
{
    /// <summary>
    /// The stand-in is the host's Play services: they are there and up to date.
    /// </summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability()
        {
        }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        /// <summary>
        /// The user can fix a missing, outdated or disabled Play services app.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) =>
            errorCode == ConnectionResult.ServiceMissing || errorCode == ConnectionResult.ServiceVersionUpdateRequired || errorCode == ConnectionResult.ServiceDisabled;

        public Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode) => new Dialog(activity);

        public string GetErrorString(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.Success:
                    return "SUCCESS";
                case ConnectionResult.ServiceMissing:
                    return "SERVICE_MISSING";
                case ConnectionResult.ServiceVersionUpdateRequired:
                    return "SERVICE_VERSION_UPDATE_REQUIRED";
                case ConnectionResult.ServiceDisabled:
                    return "SERVICE_DISABLED";
                default:
                    return "UNKNOWN_ERROR_CODE(" + errorCode + ")";
            }
        }
    }
}
