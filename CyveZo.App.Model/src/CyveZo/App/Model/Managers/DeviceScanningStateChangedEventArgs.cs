using System;
using Model.Managers.Scanning;

namespace Model.Managers
{
    /// <summary>
    /// EventArgs for when a device state is changed.
    /// </summary>
    public class DeviceScanningStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Returns this pair.
        /// </summary>
        public BleScanPair ScanPair { get; }

        /// <summary>
        /// The pair is passed on as given, with no null check.
        /// </summary>
        public DeviceScanningStateChangedEventArgs(BleScanPair  scanPair)
        {
            this.ScanPair = scanPair;
        }
    }
}
