namespace CyveZo.App.Tracking.Gandalf.Extensions
{
    /// <summary>
    /// State of the link to a watch.
    /// </summary>
    public enum WatchConnectivity
    {
        NotUsed,
    }
}
