// Stand-in for Mono.Android (not served): Android.Net.ConnectivityManager, the phone's network connections.
using System.Linq;
using System.Net.NetworkInformation;
using Android.App;
using Android.Content;

namespace Android.Net
{
    /// <summary>
    /// The host's own network: connected while the machine has a working network interface,
    /// reached by Ethernet (the machine has no mobile radio). A change of the machine's network
    /// is broadcast as the connectivity action.
    /// </summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        internal ConnectivityManager()
        {
            NetworkChange.NetworkAvailabilityChanged += (s, e) => Application.Context.SendBroadcast(new Intent(ConnectivityAction));
        }

        public static ConnectivityManager FromContext(Context context) =>
            (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);

        public Network ActiveNetwork => Interface() is NetworkInterface nic ? new Network(nic) : null;

        public NetworkInfo ActiveNetworkInfo => ActiveNetwork is Network network ? new NetworkInfo(network) : null;

        public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities(network.Interface);

        private static NetworkInterface Interface() =>
            NetworkInterface.GetIsNetworkAvailable()
                ? NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                : null;
    }
}
