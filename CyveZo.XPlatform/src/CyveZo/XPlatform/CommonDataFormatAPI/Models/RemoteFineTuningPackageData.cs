/*
 * Describes one payload of a remote fine-tuning package. RemotePackageFormat flattens it into the
 * shared package form: RftType becomes the assignment's PayLoadType, PayLoadContent becomes the
 * container's RawData, the two authentication packages travel in the container, and the other
 * properties describe the assignment.
 */
using System;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// One payload of a remote fine-tuning package; the authentication packages (Base64) vouch for it.
    /// </summary>
    public class RemoteFineTuningPackageData
    {
        public RemotePackageDataTypeRFT RftType { get; set; }

        public string HearingInstrumentID { get; set; }

        public string BleAddress { get; set; }

        public EarSide Side { get; set; }

        public ulong FittingSessionID { get; set; }

        public string MobileDeviceID { get; set; }

        public string Description { get; set; }

        public string DeviceName { get; set; }

        public string CDIVersion { get; set; }

        public string FDIVersion { get; set; }

        public string FSWVersion { get; set; }

        public DateTimeOffset CreationTime { get; set; }

        /// <summary>
        /// RemotePackageFormat looks up this property and the next two by their exact names, so
        /// renaming any of them changes where its value travels.
        /// </summary>
        public string RFTInitialAuthenticationPackage { get; set; }

        public string RFTFinalAuthenticationPackage { get; set; }

        public string PayLoadContent { get; set; }
    }
}
