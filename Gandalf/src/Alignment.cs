namespace Gandalf
{
    /// <summary>
    /// Alignment options for layout. Default leaves the choice to the platform.
    /// </summary>
    public enum Alignment
    {
        Default,
        Left,
        Center,
        Right,
        Bottom,
        Top,
        // Fills the width.
        Stretch,
        // The Android views' names for these.
        End = Right,
        Trailing = Right
    }
}
