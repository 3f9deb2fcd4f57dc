/*
 * Holds the two scan durations for the Auracast manager: an initial timeout and a regular timeout.
 */
using System;

namespace Model.Auracast.Manager
{
    public interface IAuracastManagerConfiguration
    {
        TimeSpan InitialScanTimeout { get; set; }

        TimeSpan ScanTimeout { get; set; }
    }
}
