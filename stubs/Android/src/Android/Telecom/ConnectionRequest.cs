// Stand-in for Mono.Android (not served): Android.Telecom.ConnectionRequest, what a new call asks for.
using Android.OS;

namespace Android.Telecom
{
    public class ConnectionRequest : Java.Lang.Object
    {
        public ConnectionRequest(PhoneAccountHandle accountHandle, Net.Uri handle, Bundle extras)
        {
            AccountHandle = accountHandle;
            Address = handle;
            Extras = extras;
        }

        public PhoneAccountHandle AccountHandle { get; }

        public Net.Uri Address { get; }

        public Bundle Extras { get; }
    }
}
