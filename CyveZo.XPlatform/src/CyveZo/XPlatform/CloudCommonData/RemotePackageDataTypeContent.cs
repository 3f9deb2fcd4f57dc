namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Kind of payload in a remote content package.
    /// </summary>
    public enum RemotePackageDataTypeContent
    {
        AdaptiveLearning,
        DeviceHistoryRecord,
        AppRieCurrentReceiver,
        AppRieStatus,
    }
}
