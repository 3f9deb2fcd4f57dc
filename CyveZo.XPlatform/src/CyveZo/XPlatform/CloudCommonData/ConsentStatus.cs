namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// State of the patient's consent as the cloud keeps it; Accepted is the newer name of Approved.
    /// </summary>
    public enum ConsentStatus
    {
        WaitingForApproval,
        Approved,
        Accepted = Approved,
        Renewed,
        Downloaded,
        Expired,
        Revoked,
        Deleted,
        Discontinued,
        Yes,
        No,
        LiteOnly,
        Patient_Agreed,
        Hearing_Professional_Agreed,
        Rejected,
        NoConsent,
        NotComplete,
    }
}
