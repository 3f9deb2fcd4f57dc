// Stand-in for Mono.Android (not served): Android.Telephony.TelephonyManager, the phone's mobile network.
using Android.Content;

namespace Android.Telephony
{
    /// <summary>
    /// The host has no mobile radio: no call, no mobile network.
    /// </summary>
    public class TelephonyManager : Java.Lang.Object
    {
        internal TelephonyManager()
        {
        }

        public static TelephonyManager FromContext(Context context) => (TelephonyManager)context.GetSystemService(Context.TelephonyService);

        public CallState CallState => CallState.Idle;

        public NetworkType NetworkType => NetworkType.Unknown;
    }
}
