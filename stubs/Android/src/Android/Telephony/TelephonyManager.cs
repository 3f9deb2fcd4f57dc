// Stand-in for Mono.Android (not served): Android.Telephony.TelephonyManager, the phone's mobile network.

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
    }
}
