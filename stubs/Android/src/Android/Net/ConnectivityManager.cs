// Stand-in for Mono.Android (not served): Android.Net.ConnectivityManager, the phone's network connections.

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
    }
}
