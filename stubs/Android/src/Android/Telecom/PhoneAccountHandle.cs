// Stand-in for Mono.Android (not served): Android.Telecom.PhoneAccountHandle, names a phone account.

namespace Android.Telecom
{
    public class PhoneAccountHandle : Java.Lang.Object
    {
    }
}
