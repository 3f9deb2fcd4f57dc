// Stand-in for Mono.Android (not served): Android.Telecom.TelecomManager, the phone's calls.

namespace Android.Telecom
{
    public class TelecomManager : Java.Lang.Object
    {
    }
}
