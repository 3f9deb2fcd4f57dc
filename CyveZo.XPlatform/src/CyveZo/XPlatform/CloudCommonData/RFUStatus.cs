namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// State of a remote firmware update as the app reports it for one instrument; the numbers are
    /// the service's codes, those of the app's own RFUStatus where the meaning is the same
    /// (accepted by the app, failed).
    /// </summary>
    public enum RFUStatus
    {
        Success = 504,
        Failed = 505,
        AvailableForUpdate = 508,
        InProgress = 509,
        RecoveryCanceled = 510,
        Fail = Failed,
    }
}
