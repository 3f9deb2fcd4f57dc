namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Connection state of a live assistance session that the app reports.
    /// </summary>
    public enum TAAppConnectionStatus
    {
        NotifyReceived,
        UserAccepted,
        UserRejected,
        // The rendezvous service lacks a permission it needs.
        TAConnectionStatusRendezvousServiceMissingPermission
    }
}
