/*
 * Numeric codes for remote fine-tuning (RFT), firmware-update (RFU) and service-request (RSR)
 * items, and for the kinds of package they carry. Alias members share a value with a primary
 * member, so comparisons treat them as one state, and turning such a value into text may give
 * either name. RFT status codes lie in the 300 range and RFU codes in the 500 range, so a raw
 * number shows its family. Because these enums live in namespace Cloud, they hide library types of
 * the same name for code in this namespace.
 */
namespace Cloud
{
    public enum RFXType
    {
        RFT = 1,
        RFU = 2,
        /// <summary>
        /// RFTUpdate, RFTPackage and Software all equal RFT (1), so a switch cannot have case
        /// labels for both RFT and RFTUpdate; the compiler rejects the duplicate constant.
        /// </summary>
        RFTUpdate = RFT,
        RFTPackage = RFT,
        Software = RFT,
        RFUUpdate = RFU
    }

    public enum RfxPackageInfoType
    {
        Undefined = -1,
        RFTDispenser = 0,
        RFTRestore = 1,
        RFTUpdate = 2,
        RFTSettings = 3,
        FittingData = RFTRestore,
        Software = RFTDispenser
    }

    public enum RFTStatus
    {
        Undefined = 0,
        SavedInCloud = 300,
        SentToApp = 301,
        DownloadedByApp = 302,
        AcceptedAndAppliedByApp = 303,
        DeletedByDispenser = 304,
        Failed = 305,
        RejectedByApp = 306,
        InstalledBySpecialist = 307,
        InstalledByRoS = 308,
        ClosedByTimeout = 309,
        RolledBack = 313,
        Completed = 314,
        Unknown = Undefined,
        Made = SavedInCloud,
        NewNotification = SentToApp,
        InstallationPackageReady = SentToApp,
        RedirectedToRFX = SentToApp,
        InformationalPackageReady = DownloadedByApp,
        NotStarted = DownloadedByApp,
        Applied = AcceptedAndAppliedByApp,
        Installed = AcceptedAndAppliedByApp,
        ApplyingFailed = Failed,
        Error = Failed,
        Aborted = RejectedByApp,
        ClosedBySpecialist = DeletedByDispenser
    }

    public enum RSRStatus
    {
        Undefined = 0,
        Sent = 3,
        Failed = 2,
        Closed = 1,
        Responded = 4,
        Expired = 5,
        Temporary = 6,
        Open = Sent,
        Delivered = Sent,
        SubmitFailed = Failed,
        Completed = Closed
    }

    public enum RFUStatus
    {
        Undefined = 0,
        UploadedToCloud = 500,
        ApprovedToDownload = 501,
        NotifiedtoApp = 502,
        DownloadedByApp = 503,
        AcceptedbyApp = 504,
        Failed = 505,
        RejectedbyApp = 506,
        DeletedByAdmin = 507,
        NotifiedToApp = NotifiedtoApp,
        RejectedByApp = RejectedbyApp
    }
}
