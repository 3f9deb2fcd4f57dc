namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Why a consent is presented.
    /// </summary>
    public enum ConsentTypes
    {
        NewConsent,
        ConsentUpdate,
        VersionUpdate,
        ConsentVersionUpdate,
    }
}
