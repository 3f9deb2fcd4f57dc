// Stand-in for Plugin.Connectivity v3 (not served): the phone's network connection.
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop,
        Other,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }

        public IEnumerable<ConnectionType> ConnectionTypes { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;
    }
}

namespace Plugin.Connectivity
{
    /// <summary>
    /// Online over WiFi; no change happens until the host makes one.
    /// </summary>
    public class ConnectivityImplementation : IConnectivity
    {
        private ConnectionType[] _connectionTypes = { ConnectionType.WiFi };

        public bool IsConnected => _connectionTypes.Length > 0;

        public IEnumerable<ConnectionType> ConnectionTypes => _connectionTypes;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;

        /// <summary>
        /// No types means offline.
        /// </summary>
        public void SetConnection(params ConnectionType[] connectionTypes)
        {
            // Changes come only from this host call, not from the phone's network as in the
            // plugin; ConnectivityChanged fires only when online flips (WiFi to Cellular raises
            // just the type event), and the type event fires on every call.
            var wasConnected = IsConnected;
            _connectionTypes = connectionTypes.ToArray();
            if (wasConnected != IsConnected)
            {
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = IsConnected });
            }
            ConnectivityTypeChanged?.Invoke(this, new ConnectivityTypeChangedEventArgs { IsConnected = IsConnected, ConnectionTypes = _connectionTypes });
        }
    }

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }
}
