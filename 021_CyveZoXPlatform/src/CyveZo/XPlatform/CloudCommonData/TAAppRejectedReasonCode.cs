namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Why the app rejected a live assistance call; NIL when it did not.
    /// </summary>
    public enum TAAppRejectedReasonCode
    {
        NIL,
    }
}
