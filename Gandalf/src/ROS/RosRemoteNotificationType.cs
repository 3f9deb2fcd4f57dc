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
        RFTRatingFinal,
        // The push payload's names for the fitting rating requests.
        FPRRatingRequest = RFTRating,
        FPRRatingRequestReminder = RFTRatingReminder,
        FPRRatingRequestFinal = RFTRatingFinal,
        Default = NotSupported
    }
}
