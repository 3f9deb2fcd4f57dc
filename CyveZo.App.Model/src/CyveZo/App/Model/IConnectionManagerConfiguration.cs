/*
 * Connection settings that raise PropertyChanged. Only DisconnectWhenGoingToBackground can be set;
 * the BLE and discovery switches are read-only.
 */
using System.ComponentModel;

namespace CyveZo.App.Model
{
    public interface IConnectionManagerConfiguration : INotifyPropertyChanged
    {
        bool DisconnectWhenGoingToBackground { get; set; }

        bool BLEConnectionEnabled { get; }

        bool UseScanForDiscovery { get; }
        
        bool UsePairedDevicesForDiscovery { get; }
    }
}
