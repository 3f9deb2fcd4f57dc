using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// The serialised form of every remote package: the metadata, and the payloads, where
    /// PayloadDataCollection[i] is the payload of the assignment with ContainerIndex i.
    /// </summary>
    public class PackageData
    {
        public PackageMetadata Metadata { get; set; }

        public List<PayloadData> PayloadDataCollection { get; set; }
    }
}
