namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Where the rating of a fitting stands: not asked for yet, postponed, declined, dismissed or
    /// given (submitted).
    /// </summary>
    public enum RFTRatingsStatus
    {
        AWAITING_ACTIVITY,
        RemindLater,
        DoNotAsk,
        Dismissed,
        Rated,
        SUBMITTED = Rated,
    }
}
