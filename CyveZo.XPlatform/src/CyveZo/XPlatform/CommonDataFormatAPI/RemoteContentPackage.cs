using System.Collections.Generic;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    /// <summary>
    /// Remote content (ADL, DHR, receiver data) of one or more instruments, serialised for the cloud.
    /// </summary>
    public class RemoteContentPackage
    {
        public List<RemoteContentPackageData> PackageContents { get; } = new List<RemoteContentPackageData>();

        public void AddRemoteContentData(RemoteContentPackageData data)
        {
            PackageContents.Add(data);
        }

        public string SerializeData()
        {
            return RemotePackageFormat.Serialize(null, PackageContents, nameof(RemoteContentPackageData.RemoteContentType));
        }
    }
}
