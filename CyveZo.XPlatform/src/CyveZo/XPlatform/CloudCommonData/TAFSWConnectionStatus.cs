namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Connection state of the fitting software's side of a live assistance session; NIL when the
    /// service reports none.
    /// </summary>
    public enum TAFSWConnectionStatus
    {
        NIL,
        TAFSWDisconnected,
    }
}
