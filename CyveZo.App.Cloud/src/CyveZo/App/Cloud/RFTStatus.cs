namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public enum RFTStatus
    {
        /// <summary>
        /// The cloud status values run from 300 to 306; 0 means no status is known.
        /// </summary>
        Undefined = 0,

        SavedInCloud = 300,
        SentToApp = 301,
        DownloadedByApp = 302,
        AcceptedAndAppliedByApp = 303,
        DeletedByDispenser = 304,
        Failed = 305,
        RejectedByApp = 306
    }
}
