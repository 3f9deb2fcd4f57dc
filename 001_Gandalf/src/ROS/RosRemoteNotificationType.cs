namespace Gandalf.ROS
{
    /// <summary>
    /// NotSupported is the first value, the default for unknown types.
    /// </summary>
    public enum RosRemoteNotificationType
    {
        NotSupported,
        RFT,
        RFU,
        CloseRSR,
        RFTRating,
        RFTRatingReminder,
        RFTRatingFinal
    }
}
