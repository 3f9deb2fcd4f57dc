namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// The faces a patient picks to rate a fitting.
    /// </summary>
    public enum FittingRatingSmileyEnums
    {
        Sad,
        Neutral,
        Happy,
    }
}
