namespace Gandalf
{
    /// <summary>
    /// Unit used to interpret a line-spacing value.
    /// </summary>
    public enum LineSpaceUnit
    {
        Default,
        Points,
        Lines
    }
}
