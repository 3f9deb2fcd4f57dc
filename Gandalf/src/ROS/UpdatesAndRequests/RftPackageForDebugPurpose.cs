/*
 * Maps the JSON keys of an RFT package to properties for Json.NET: metadata with package
 * information and payload assignments, validation data, and an array of payload data entries. Each
 * JsonProperty gives the exact key matched to its property.
 */
using Newtonsoft.Json;
using CyveZo.XPlatform.Common;

namespace Gandalf.ROS.UpdatesAndRequests
{
    public class RftPackageForDebugPurpose
    {
        [JsonProperty("Metadata")]
        public MetadataForDebugPurpose Metadata { get; set; }

        [JsonProperty("ValidationData")]
        public ValidationDataForDebugPurpose ValidationData { get; set; }

        [JsonProperty("PayloadDataCollection")]
        public PayloadDataCollectionForDebugPurpose[] PayloadDataCollection { get; set; }
    }

    public class MetadataForDebugPurpose
    {
        [JsonProperty("PackageInformation")]
        public PackageInformationForDebugPurpose PackageInformation { get; set; }

        [JsonProperty("PayloadAssignments")]
        public PayloadAssignmentForDebugPurpose[] PayloadAssignments { get; set; }

    }
}
