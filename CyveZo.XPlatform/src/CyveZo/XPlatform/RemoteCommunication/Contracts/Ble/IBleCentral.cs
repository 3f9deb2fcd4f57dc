using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    /// <summary>
    /// The phone's Bluetooth side as the remote peripheral uses it: scans and the devices found.
    /// </summary>
    public interface IBleCentral
    {
        /// <summary>
        /// Scans for the duration (for devices offering one of the services, when any are given)
        /// and completes when the scan is over.
        /// </summary>
        Task StartScanning(TimeSpan duration, ScanType scanType, params Uuid[] uuids);

        Task StopScanning();

        IEnumerable<IBleDevice> FoundDevices { get; }
    }
}
