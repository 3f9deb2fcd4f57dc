namespace Gandalf.ROS.RSR
{
    /// <summary>
    /// How much the problem of a remote service request bothers the user, mildest first; the
    /// severity picker offers them in this order.
    /// </summary>
    public enum Severity
    {
        SlightlyAnnoying,
        Annoying,
        HearingAidUnusable,
    }
}
