namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Kind of payload in a remote firmware update package.
    /// </summary>
    public enum RemotePackageDataTypeRFU
    {
        FirmwareUpdate,
        AFUPackage,
    }
}
