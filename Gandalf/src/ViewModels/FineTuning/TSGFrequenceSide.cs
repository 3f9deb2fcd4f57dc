namespace Gandalf.ViewModels.FineTuning
{
    /// <summary>
    /// The side a tinnitus frequency value applies to.
    /// </summary>
    public enum TSGFrequenceSide
    {
        Left,
        Right,
        Both,
        // The tinnitus noise view's name for both sides.
        AllSides = Both,
        // The Android views' names for these.
        LeftSide = Left,
        RightSide = Right
    }
}
