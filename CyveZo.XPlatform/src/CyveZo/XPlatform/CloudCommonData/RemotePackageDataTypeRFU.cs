namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Kind of payload in a remote firmware update package, and which of them a reported status
    /// concerns: the update itself, or the package that restores the instrument (rollback).
    /// </summary>
    public enum RemotePackageDataTypeRFU
    {
        FirmwareUpdate,
        AFUPackage,
        Firmware = FirmwareUpdate,
        FW = FirmwareUpdate,
        Download = FirmwareUpdate,
        PackageInstallationData = FirmwareUpdate,
        Rollback = AFUPackage,
    }
}
