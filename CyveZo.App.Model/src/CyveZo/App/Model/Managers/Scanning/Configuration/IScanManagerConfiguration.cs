using System;

namespace Model.Managers.Scanning.Configuration
{
    /// <summary>
    /// The RSSI threshold is in dBm and is typically negative.
    /// </summary>
    public interface IScanManagerConfiguration
    {
        /// <summary>
        /// This is the receive signal strength indicator (RSSI) threshold <b>in</b> dBm. This value will only be in effect after the first monitor, to allow a device to be discovered, if the pairing procedure is not initiated by the user (and thus, the user does not know for sure, that the hearing aid is actually within range).
        /// </summary>
        int DiscoverDeviceRssiThreshold { get; set; }

        /// <summary>
        /// This is the maximum time used by the Scanning Manager to monitor advertisement <see cref="BleScanEvent"/>s nearby. This time may be extended in cases where the SDK discovers new devices while scanning.
        /// </summary>
        TimeSpan DefaultMonitoringInterval { get; set; }
    }
}
