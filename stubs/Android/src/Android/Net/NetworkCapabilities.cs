// Stand-in for Mono.Android (not served): Android.Net.NetworkCapabilities, what a network offers.
using System.Net.NetworkInformation;

namespace Android.Net
{
    /// <summary>
    /// From the machine's interface: Wi-Fi for a wireless one, else Ethernet; its speed in both
    /// directions.
    /// </summary>
    public class NetworkCapabilities : Java.Lang.Object
    {
        private readonly NetworkInterface _interface;

        internal NetworkCapabilities(NetworkInterface networkInterface)
        {
            _interface = networkInterface;
        }

        public int LinkDownstreamBandwidthKbps => (int)System.Math.Min(int.MaxValue, System.Math.Max(0, _interface.Speed) / 1000);

        public int LinkUpstreamBandwidthKbps => LinkDownstreamBandwidthKbps;

        public bool HasTransport(TransportType transportType) =>
            transportType == (_interface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? TransportType.Wifi : TransportType.Ethernet);
    }
}
