namespace Gandalf.ViewModels
{
    /// <summary>
    /// Where a dialog is placed on screen; NotSet leaves the placement to the view.
    /// </summary>
    public enum DialogPlacement
    {
        NotSet,
        Top,
        Bottom
    }
}
