namespace Gandalf.Managers.VoipManager
{
    /// <summary>
    /// Notifies when a call state changes. States: In Call and out of call.
    /// Handles Cellular calls and VOIP calls. 
    /// </summary>
    public enum VoipNotificationType
    {
        /// <summary>
        /// StartCall is 0 and CancelCall follows it.
        /// </summary>
        StartCall = 0,
        CancelCall
    }
}
