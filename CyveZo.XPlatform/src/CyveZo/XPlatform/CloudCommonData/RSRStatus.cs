namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// State of a remote service request.
    /// </summary>
    public enum RSRStatus
    {
        Undefined,
        Sent,
        Closed,
        Failed,
    }
}
