// Stand-in for Mono.Android (not served): Android.Net.Network, one network the phone is on.
using System.Net.NetworkInformation;

namespace Android.Net
{
    public sealed class Network : Java.Lang.Object
    {
        internal Network(NetworkInterface networkInterface)
        {
            Interface = networkInterface;
        }

        internal NetworkInterface Interface { get; }
    }
}
