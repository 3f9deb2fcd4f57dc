namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// State of a remote fine-tuning package.
    /// </summary>
    public enum RFTStatus
    {
        Undefined,
        SavedInCloud,
        SentToApp,
        DownloadedByApp,
        AcceptedAndAppliedByApp,
        RejectedByApp,
        DeletedByDispenser,
        Failed,
    }
}
