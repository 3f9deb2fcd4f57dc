// Stand-in for Mono.Android (not served): Android.Telecom.ConnectionRequest, what a new call asks for.

namespace Android.Telecom
{
    public class ConnectionRequest : Java.Lang.Object
    {
    }
}
