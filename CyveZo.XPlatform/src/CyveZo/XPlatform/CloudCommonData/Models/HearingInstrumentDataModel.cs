/*
 * Carries one hearing instrument's identity, address, ear side, fitting id, versions and feature
 * flags between app and cloud. Other models embed it, singly or in lists, to say which instruments
 * a record, request, message or update concerns.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// A hearing instrument as the cloud knows it; binary identifiers travel as Base64.
    /// </summary>
    public class HearingInstrumentDataModel
    {
        public string HIID { get; set; }

        public string BTAddress { get; set; }

        public EarSide EarSide { get; set; }

        /// <summary>
        /// Held as ulong here, while RemoteFineTuningDataModel keeps its LastFittedID as uint.
        /// </summary>
        public ulong LastFittedID { get; set; }

        public string FSWVersion { get; set; }

        public string FirmwareVersion { get; set; }

        public bool IsRFTEnabled { get; set; }

        public bool IsRFUEnabled { get; set; }

        public int BrandId { get; set; }

        public string SerialNumber { get; set; }

        public string ModelName { get; set; }

        public string DeviceName { get; set; }

        public string CDIVersion { get; set; }

        public string FDIVersion { get; set; }

        public string Challenge { get; set; }

        public int CustomerCode { get; set; }
    }
}
