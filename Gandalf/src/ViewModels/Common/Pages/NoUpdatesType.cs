namespace Gandalf.ViewModels.Common.Pages
{
    /// <summary>
    /// Which list the empty-list card stands in: the open or the closed updates and requests.
    /// </summary>
    public enum NoUpdatesType
    {
        NoOpenUpdatesAndRequests,
        NoClosedUpdatesAndRequests
    }
}
