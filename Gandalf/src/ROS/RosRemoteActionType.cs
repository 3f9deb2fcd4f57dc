namespace Gandalf.ROS
{
    /// <summary>
    /// Whether a remote action runs now or later.
    /// </summary>
    public enum RosRemoteActionType
    {
        Now,
        Later,
        // Open the rating of a fitting.
        Rate
    }
}
