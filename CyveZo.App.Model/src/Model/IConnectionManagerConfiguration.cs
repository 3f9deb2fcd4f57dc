using System.ComponentModel;

namespace Model {

    /// <summary>
    /// Configuration interface for ConnectionManager.
    /// </summary>
    public interface IConnectionManagerConfiguration : INotifyPropertyChanged {
        /// <summary>
        /// If true, connections are closed when entering background mode.
        /// </summary>
        bool DisconnectWhenGoingToBackground { get; set; }

        /// <summary>
        /// If false, Streaming, ADL, and similar features are disabled.
        /// </summary>
        bool BLEConnectionEnabled { get; }

        /// <summary>
        /// If true, HI HOMER discovery uses polling with Central.ScanForPeripheralsAsync
        /// </summary>
        bool UseScanForDiscovery { get; }

        /// <summary>
        /// If true, HI HOMER discovery uses polling with Central.PeripheralsFromKnownIdentifiers
        /// </summary>
        bool UsePairedDevicesForDiscovery { get; }
    }
}
