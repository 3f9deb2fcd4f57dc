namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Why the app rejected a live assistance call; NIL when it did not.
    /// </summary>
    public enum TAAppRejectedReasonCode
    {
        NIL,
        // Why the app turned a call down, as the Android call handling reports it.
        TAAppRejectedReasonSystemPermission,
        TAAppRejectedReasonNoAnswer,
        TAAppRejectedReasonDemoMode,
        TAAppRejectedReasonClientBusy,
        HcpRejected,
        DoNotDisturb
    }
}
