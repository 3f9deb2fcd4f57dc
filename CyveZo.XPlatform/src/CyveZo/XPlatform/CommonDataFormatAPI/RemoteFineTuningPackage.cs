/*
 * Builds a remote fine-tuning package from payload items added one by one and serialises it, or
 * takes its contents and description from a serialised string. Both directions go through
 * RemotePackageFormat, with RftType as the type property.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    /// <summary>
    /// A remote fine-tuning package: built for upload, or read from the cloud.
    /// </summary>
    public class RemoteFineTuningPackage
    {
        public List<RemoteFineTuningPackageData> PackageContents { get; private set; } = new List<RemoteFineTuningPackageData>();

        public string PackageDescription { get; set; }

        public void AddRemoteFineTuningData(RemoteFineTuningPackageData data)
        {
            PackageContents.Add(data);
        }

        public string SerializeData()
        {
            return RemotePackageFormat.Serialize(PackageDescription, PackageContents, nameof(RemoteFineTuningPackageData.RftType));
        }

        public void DeSerializeData(string data)
        {
            // Replaces the list instead of appending to it, so items added earlier are dropped.
            PackageContents = RemotePackageFormat.Deserialize<RemoteFineTuningPackageData>(data, nameof(RemoteFineTuningPackageData.RftType), out var description);
            PackageDescription = description;
        }
    }
}
