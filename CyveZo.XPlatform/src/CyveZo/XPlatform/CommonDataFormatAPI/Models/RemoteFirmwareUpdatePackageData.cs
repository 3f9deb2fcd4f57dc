using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// One payload of a remote firmware update package.
    /// </summary>
    public class RemoteFirmwareUpdatePackageData
    {
        public RemotePackageDataTypeRFU RfuType { get; set; }

        public string PayLoadContent { get; set; }
    }
}
