namespace Gandalf.Converters
{
    /// <summary>
    /// The names of the colour value converters the platforms register; a binding names its
    /// converter with ToString().
    /// </summary>
    public enum ColorType
    {
        DroidColorFromColor
    }
}
