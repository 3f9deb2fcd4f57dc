namespace Gandalf
{
    /// <summary>
    /// What a toolbar button does, so pages and views can find a button by its role. Standard is
    /// first and so the default.
    /// </summary>
    public enum ToolbarButtonType
    {
        Standard,
        Navigation,
        Cancel,
        Close,
        Send,
        Warranty,
        HamburgerButton
    }
}
