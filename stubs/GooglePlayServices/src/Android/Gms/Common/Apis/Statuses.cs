// Stand-in for Google Play services (not served): Android.Gms.Common.Apis.Statuses, the outcome of a Play services call.
using Android.App;

namespace Android.Gms.Common.Apis
{
    public sealed class Statuses : Java.Lang.Object
    {
        public Statuses(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }

        public bool IsSuccess => StatusCode <= 0;

        /// <summary>
        /// Shows the dialog that fixes the outcome: an activity the host starts for a result.
        /// </summary>
        public void StartResolutionForResult(Activity activity, int requestCode) =>
            activity.StartActivityForResult(new Content.Intent("com.google.android.gms.location.settings.CHECK_SETTINGS"), requestCode);
    }
}
