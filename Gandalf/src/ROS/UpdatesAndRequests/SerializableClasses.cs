/*
 * Plain data classes for reading or writing JSON with Newtonsoft.Json, without any logic. Each
 * property is bound by JsonProperty to a fixed key. Some keys differ from the property name only
 * by casing, such as "IsRFTEnabled" for IsRftEnabled, so renaming a property leaves the JSON
 * format unchanged. Numeric values are long, and time stamps are DateTimeOffset, which keeps the
 * UTC offset.
 */
using Newtonsoft.Json;
using System;

namespace Gandalf.ROS.UpdatesAndRequests
{
    /// <summary>
    /// A JSON key that is missing when reading leaves its property at the default: null for
    /// strings, 0 for numbers.
    /// </summary>
    public class PackageInformationForDebugPurpose
    {
        [JsonProperty("Version")]
        public string Version { get; set; }

        [JsonProperty("PackageType")]
        public long PackageType { get; set; }

        [JsonProperty("CreationTime")]
        public DateTimeOffset CreationTime { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Several keys here carry upper-case abbreviations ("FittingSessionID", "CDIVersion") that are
    /// mapped onto property names written in Pascal case.
    /// </summary>
    public class PayloadAssignmentForDebugPurpose
    {
        [JsonProperty("ContainerIndex")]
        public long ContainerIndex { get; set; }

        [JsonProperty("PayLoadType")]
        public long PayLoadType { get; set; }

        [JsonProperty("SerialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("NetworkAddress")]
        public string NetworkAddress { get; set; }

        [JsonProperty("OtherNetworkAddress")]
        public string OtherNetworkAddress { get; set; }

        /// <summary>
        /// Absent keys deserialize to false for these two flags.
        /// </summary>
        [JsonProperty("IsRFTEnabled")]
        public bool IsRftEnabled { get; set; }

        [JsonProperty("IsRFUEnabled")]
        public bool IsRfuEnabled { get; set; }

        [JsonProperty("PowerLevel")]
        public long PowerLevel { get; set; }

        [JsonProperty("HearingInstrumentID")]
        public string HearingInstrumentId { get; set; }

        [JsonProperty("BleAddress")]
        public string BleAddress { get; set; }

        [JsonProperty("Side")]
        public long Side { get; set; }

        [JsonProperty("PayLoadContent")]
        public string PayLoadContent { get; set; }

        [JsonProperty("FittingSessionID")]
        public long FittingSessionId { get; set; }

        [JsonProperty("CreationTime")]
        public DateTimeOffset CreationTime { get; set; }

        [JsonProperty("CDIVersion")]
        public string CdiVersion { get; set; }

        [JsonProperty("FDIVersion")]
        public string FdiVersion { get; set; }

        [JsonProperty("ReceiverType")]
        public long ReceiverType { get; set; }
    }

    /// <summary>
    /// Shares the "ContainerIndex" key name with PayloadAssignmentForDebugPurpose, and all of its
    /// other values are kept as strings.
    /// </summary>
    public class PayloadDataCollectionForDebugPurpose
    {
        [JsonProperty("ContainerIndex")]
        public long ContainerIndex { get; set; }

        [JsonProperty("RFTInitialAuthenticationPackage")]
        public string RftInitialAuthenticationPackage { get; set; }

        [JsonProperty("RFTFinalAuthenticationPackage")]
        public string RftFinalAuthenticationPackage { get; set; }

        [JsonProperty("RawData")]
        public string RawData { get; set; }
    }

    /// <summary>
    /// Both arrays are null unless their keys appear in the JSON being read.
    /// </summary>
    public class ValidationDataForDebugPurpose
    {
        [JsonProperty("MetadataHashes")]
        public string[] MetadataHashes { get; set; }

        [JsonProperty("PayloadHashes")]
        public string[] PayloadHashes { get; set; }
    }
}
