/*
 * Holds one payload of a remote content package, together with the instrument, session and
 * software versions it came from. RemoteContentPackage collects these and passes them to
 * RemotePackageFormat.Serialize.
 */
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// One payload of a remote content package (ADL, DHR, receiver data) with the instrument it came from.
    /// </summary>
    public class RemoteContentPackageData
    {
        /// <summary>
        /// Holds the payload's kind: adaptive learning, device history record, current receiver or
        /// receiver status. RemoteContentPackage.SerializeData passes the name of this property to
        /// the serialiser.
        /// </summary>
        public RemotePackageDataTypeContent RemoteContentType { get; set; }

        public string HearingInstrumentID { get; set; }

        public string BleAddress { get; set; }

        public EarSide Side { get; set; }

        public ulong FittingSessionID { get; set; }

        public string MobileDeviceID { get; set; }

        public string Description { get; set; }

        public string CDIVersion { get; set; }

        public string FDIVersion { get; set; }

        public string FSWVersion { get; set; }

        public ReceiverType ReceiverType { get; set; }

        public string ReceiverSerialNumber { get; set; }

        public string PayLoadContent { get; set; }
    }
}
