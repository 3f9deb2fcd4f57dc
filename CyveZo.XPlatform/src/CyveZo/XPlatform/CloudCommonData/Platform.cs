namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// The mobile platform a device registers with; Automatic lets the service decide.
    /// </summary>
    public enum Platform
    {
        Automatic,
        Android,
    }
}
