/*
 * Holds the app's settings as a value type that ConfigurationManager reads from JSON, completes
 * from a default instance and writes back to user settings. Nullable members let a missing JSON
 * key stay null, so the manager can tell "not set" apart from an explicit false or zero and fill
 * only the unset ones.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyveZo.App.Model.Configuration
{
    public struct ConfigurationData
    {
        public string ExternAppUrl { get; set; }
        public string EndpointDiscoveryServiceUrl { get; set; }
        public Dictionary<string, string> SubscriptionKeys { get; set; }

        /// <summary>
        /// Interval in minutes
        /// </summary>
        public long AdlSendInterval { get; set; }
        public bool? IsTestViewEnabled { get; set; }
        /// <summary>
        /// When true, ConfigurationManager's merge writes the merged configuration to user
        /// settings.
        /// </summary>
        public bool PersistentConfiguration { get; set; }
        public bool? LogToConsole { get; set; }
        public bool? LogToFile { get; set; }
        public string LogLevel { get; set; }
        public bool ClearAllLogFiles { get; set; }
        public string GnOsCloudEnvironment { get; set; }
        public double? NudgingSpeedFactor { get; set; }
        public double? NPSSpeedFactor { get; set; }
        public bool? NPSEnabled { get; set; }
        public bool? DebugMode { get; set; }
        public bool? AuracastDebugModeEnabled { get; set; }
        /// <summary>
        /// Saved and supplied as a hex string; the manager decodes it into text after persisting.
        /// </summary>
        public string ClientLicense { get; set; }
        public bool SkipHiidEndpointDiscovery { get; set; }

        public override string ToString()
        {
            // Serializes every member, including SubscriptionKeys and ClientLicense, into the
            // text.
            return $"[ConfigurationData: {JsonConvert.SerializeObject(this)}]";
        }
    }
}
