namespace CyveZo.App.Tracking.Gandalf.Extensions
{
    /// <summary>
    /// How the new fitting compares with the one before, as the user answers.
    /// </summary>
    public enum FittingRatingCompareEnums
    {
        Worse,
        Same,
        Better,
    }
}
