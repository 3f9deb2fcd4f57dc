/*
 * Tracks the device's connectivity for INetworkMonitor. A broadcast receiver registered for
 * connectivity changes feeds the StatusChanged event. Availability, link speeds and a coarse
 * network type are read on demand from the ConnectivityManager's active network. No connectivity
 * state is cached, so every query asks the system again.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Telephony;
using Common;
using System;
using Android.OS;

namespace Gandalf.Droid.Platform.Cloud
{
    public class NetworkBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Raises Received for any broadcast delivered to it; the filter it was registered with
        /// decides which broadcasts those are.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            Received?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Received;
        private DroidNetworkMonitor _droidNetworkMonitor;
    }

    public class DroidNetworkMonitor : INetworkMonitor
    {
        private readonly ConnectivityManager _connectivityManager;
        private Context _context;

        public DroidNetworkMonitor(Context context)
        {
            _context = context;
            _connectivityManager = ConnectivityManager.FromContext(_context);

            // Events are forwarded with the receiver as sender, so StatusChanged handlers see the
            // NetworkBroadcastReceiver rather than this monitor as the sender.
            NetworkBroadcastReceiver m = new NetworkBroadcastReceiver();
            m.Received += (sender, args) =>
            {
                StatusChanged?.Invoke(sender, args);
            };
            context.RegisterReceiver(m, new IntentFilter(ConnectivityManager.ConnectivityAction));
        }

        public bool IsNetworkAvailable
        {
            get
            {
                NetworkInfo activeConnection = _connectivityManager.ActiveNetworkInfo;
                // A network that exists but is still connecting, or has disconnected, counts as
                // unavailable.
                return (activeConnection != null) && activeConnection.IsConnected;
            }
        }

        public event EventHandler StatusChanged;

        /// <summary>
        /// Returns the downstream bandwidth estimate of the active network in kbps, or null when
        /// the capabilities lookup gives nothing.
        /// </summary>
        public int? GetDownSpeed()
        {
            Network network = _connectivityManager?.ActiveNetwork;
            NetworkCapabilities nc = _connectivityManager?.GetNetworkCapabilities(network);

            if (nc == null)
            {
                return null;
            }

            return nc.LinkDownstreamBandwidthKbps;
        }

        /// <summary>
        /// Uses the same lookup as GetDownSpeed and returns the upstream estimate in kbps.
        /// </summary>
        public int? GetUpSpeed()
        {
            Network network = _connectivityManager?.ActiveNetwork;
            NetworkCapabilities nc = _connectivityManager?.GetNetworkCapabilities(network);

            if (nc == null)
            {
                return null;
            }

            return nc.LinkUpstreamBandwidthKbps;
        }

        /// <summary>
        /// Checks transports in a fixed order (Wi-Fi, cellular, VPN, Wi-Fi Aware) and returns the
        /// first match, so a VPN carried over Wi-Fi reports "Wifi".
        /// </summary>
        public string GetNetworkType()
        {
            Network network = _connectivityManager?.ActiveNetwork;
            NetworkCapabilities nc = _connectivityManager?.GetNetworkCapabilities(network);

            if (nc == null)
            {
                return "Unknown";
            }

            bool hasWifi = nc.HasTransport(TransportType.Wifi);
            bool hasCellular = nc.HasTransport(TransportType.Cellular);
            bool hasVPN = nc.HasTransport(TransportType.Vpn);
            bool hasWifiAware = nc.HasTransport(TransportType.WifiAware);

            if (hasWifi)
            {
                return "Wifi";
            }

            if (hasCellular)
            {
                // For cellular, the generation comes from the telephony service's current radio
                // type, not from the capabilities. For example, LTE gives "4G" and HSPA gives
                // "3G".
                NetworkType providerName = ((TelephonyManager)_context.GetSystemService(Context.TelephonyService)).NetworkType;

                switch (providerName)
                {
                    case NetworkType.Cdma:
                    case NetworkType.Gprs:
                    case NetworkType.Edge:
                    case NetworkType.OneXrtt:
                    case NetworkType.Iden:
                        return "2G";

                    case NetworkType.Umts:
                    case NetworkType.Evdo0:
                    case NetworkType.EvdoA:
                    case NetworkType.Hsdpa:
                    case NetworkType.Hsupa:
                    case NetworkType.Hspa:
                    case NetworkType.EvdoB:
                    case NetworkType.Ehrpd:
                    case NetworkType.Hspap:
                        return "3G";

                    case NetworkType.Lte:
                        return "4G";

                    case NetworkType.Nr:
                        return "5G";
                }

                // Radio types not listed above, including an unknown one, fall through to
                // "Unknown".
                return "Unknown";
            }

            if (hasVPN)
            {
                return "Vpn";
            }

            if (hasWifiAware)
            {
                return "WifiAware";
            }

            return "Unknown";
        }
    }
}
