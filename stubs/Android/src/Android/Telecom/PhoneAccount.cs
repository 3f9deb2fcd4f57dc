// Stand-in for Mono.Android (not served): Android.Telecom.PhoneAccount, an account that places and takes calls.

namespace Android.Telecom
{
    public class PhoneAccount : Java.Lang.Object
    {
    }
}
