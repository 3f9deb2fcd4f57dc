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
        Top
    }
}
