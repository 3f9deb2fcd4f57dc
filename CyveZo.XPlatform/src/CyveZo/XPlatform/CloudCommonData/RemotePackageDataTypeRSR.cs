namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Kind of payload in a remote service request package.
    /// </summary>
    public enum RemotePackageDataTypeRSR
    {
        ConfigurationCompressed,
        RsrAnswersXml,
        RsrXmlWrapper,
    }
}
