/*
 * Default scan timeouts for the Auracast manager, both thirty seconds and settable.
 */
using System;

namespace Model.Auracast.Manager
{
    public class AuracastManagerConfiguration : IAuracastManagerConfiguration
    {
        public TimeSpan InitialScanTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan ScanTimeout { get; set; } = TimeSpan.FromSeconds(30);
    }
}
