namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// The patient's rating of a fitting; Empty until one is given.
    /// </summary>
    public enum RFTRatingsValue
    {
        Empty,
        Bad,
        Medium,
        Good,
        NotDefined = Empty,
        Positive = Good,
    }
}
