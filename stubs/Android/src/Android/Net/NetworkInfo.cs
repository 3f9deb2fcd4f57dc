// Stand-in for Mono.Android (not served): Android.Net.NetworkInfo, the state of a network.
namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(Network network)
        {
            IsConnected = network.Interface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up;
        }

        public bool IsConnected { get; }
    }
}
