/*
 * Checks whether Google Play services are usable on the device. When they aren't, it optionally
 * shows Google's resolution dialog and logs the reason.
 */
using Android.App;
using Android.Gms.Common;
using Common.Logging;

namespace Gandalf.Droid.Platform.PlayService
{
    public static class PlayServiceHelper
    {
        private const int REQUEST_CODE = 100;

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(PlayServiceHelper));
        public static bool IsPlayServicesAvailable(Activity context, bool show)
        {
            var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);

            // Any status other than Success returns false, whether or not a dialog is shown.
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    // Request code 100 identifies the dialog's result when it comes back to the
                    // activity.
                    if (show)
                        GoogleApiAvailability.Instance.GetErrorDialog(context, resultCode, REQUEST_CODE).Show();

                    logger.Error("Play Service Error: {0}", GoogleApiAvailability.Instance.GetErrorString(resultCode));
                }
                else
                {
                    // The user can't resolve this error, so no dialog is offered even when show is
                    // true.
                    logger.Error("Play Service does not start");
                }
                return false;
            }

            return true;
        }
    }
}
