namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Which client asks the cloud for a licence.
    /// </summary>
    public enum ClientID
    {
        MobileApp,
        CyveZoLinkApp,
    }
}
