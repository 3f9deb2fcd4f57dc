namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// State of a remote fine-tuning package; the numbers are the service's codes, the same as the
    /// app's own RFTStatus.
    /// </summary>
    public enum RFTStatus
    {
        Undefined = 0,
        SavedInCloud = 300,
        SentToApp = 301,
        DownloadedByApp = 302,
        AcceptedAndAppliedByApp = 303,
        RejectedByApp = 306,
        DeletedByDispenser = 304,
        Failed = 305,
    }
}
