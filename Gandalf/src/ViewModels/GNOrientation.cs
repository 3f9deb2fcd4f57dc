namespace Gandalf.ViewModels
{
    /// <summary>
    /// How a dialog stacks its buttons; Horizontal is the default.
    /// </summary>
    public enum GNOrientation
    {
        Horizontal,
        Vertical
    }
}
