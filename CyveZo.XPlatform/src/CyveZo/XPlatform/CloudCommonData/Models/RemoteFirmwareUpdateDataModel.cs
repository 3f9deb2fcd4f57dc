namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// A remote firmware update for a hearing instrument; PackageData holds the serialised package.
    /// </summary>
    public class RemoteFirmwareUpdateDataModel
    {
        public string RFUID { get; set; }

        public string FirmwareVersion { get; set; }

        public string PackageData { get; set; }

        public HearingInstrumentDataModel HearingInstrument { get; set; }

        public RemotePackageDataTypeRFU RFUType { get; set; }

        public RFUStatus Status { get; set; }

        public string TargetedFirmwareVersion { get; set; }
    }
}
