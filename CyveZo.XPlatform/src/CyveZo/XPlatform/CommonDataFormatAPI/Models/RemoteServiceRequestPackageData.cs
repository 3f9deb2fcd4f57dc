using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// One payload of a remote service request package with the instrument it came from.
    /// </summary>
    public class RemoteServiceRequestPackageData
    {
        public RemotePackageDataTypeRSR RsrType { get; set; }

        public string HearingInstrumentID { get; set; }

        public string BleAddress { get; set; }

        public EarSide Side { get; set; }

        public ulong FittingSessionID { get; set; }

        public string MobileDeviceID { get; set; }

        public string Description { get; set; }

        public string CDIVersion { get; set; }

        public string FDIVersion { get; set; }

        public string FSWVersion { get; set; }

        public string PayLoadContent { get; set; }
    }
}
