/*
 * Scanning settings with defaults: an RSSI threshold of -60 and a ten-second monitoring interval,
 * both settable.
 */
using System;

namespace Model.Managers.Scanning.Configuration
{
    public class ScanManagerConfiguration : IScanManagerConfiguration
    {
        public int DiscoverDeviceRssiThreshold { get; set; } = -60;

        public TimeSpan DefaultMonitoringInterval { get; set; } = TimeSpan.FromSeconds(10);
    }
}
