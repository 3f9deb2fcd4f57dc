namespace Gandalf
{
    /// <summary>
    /// Unit used to interpret a line-spacing value.
    /// </summary>
    public enum LineSpaceUnit
    {
        Default,
        Points,
        Lines,
        // The Android text style's names: a fixed spacing (Em), or a multiple of the line (Px).
        Em = Points,
        Px = Lines
    }
}
