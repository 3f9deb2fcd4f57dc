namespace Gandalf.ViewModels.Common.Pages
{
    /// <summary>
    /// The delete button of an updates-and-requests card: hidden, shrunk (first tap expands it) or
    /// expanded (the next tap deletes).
    /// </summary>
    public enum UpdateAndRequestCardDeleteState
    {
        Hidden,
        Shrinked,
        Expanded,
        // The Android card's names: at rest, and shrunk while dragged open.
        Normal = Hidden,
        Drag = Shrinked
    }
}
