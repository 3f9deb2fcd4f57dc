namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public enum RFUStatus
    {
        Undefined,
        /// <summary>
        /// The numbers are not in declaration order; RejectedbyApp is 506 and Failed is 505.
        /// </summary>
        UploadedToCloud = 500,
        ApprovedToDownload = 501,
        NotifiedtoApp = 502,
        DownloadedByApp = 503,
        AcceptedbyApp = 504,
        RejectedbyApp = 506,
        Failed = 505,
        DeletedByAdmin = 507
    }
}
