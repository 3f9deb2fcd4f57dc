namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Kind of payload in a remote fine-tuning package.
    /// </summary>
    public enum RemotePackageDataTypeRFT
    {
        Undefined,
        Dispenser,
        Restore,
        Update,
        Settings,
        HearingProfileUpload,
    }
}
