using System.Collections.Generic;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    /// <summary>
    /// A remote firmware update package as read from the cloud.
    /// </summary>
    public class RemoteFirmwareUpdatePackage
    {
        public List<RemoteFirmwareUpdatePackageData> PackageContents { get; private set; } = new List<RemoteFirmwareUpdatePackageData>();

        public void DeSerializeData(string data)
        {
            PackageContents = RemotePackageFormat.Deserialize<RemoteFirmwareUpdatePackageData>(data, nameof(RemoteFirmwareUpdatePackageData.RfuType), out _);
        }
    }
}
