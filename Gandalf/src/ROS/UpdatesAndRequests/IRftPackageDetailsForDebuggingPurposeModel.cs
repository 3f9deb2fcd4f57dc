namespace Gandalf.ROS.UpdatesAndRequests
{
    /// <summary>
    /// A row of the debug detail list: a heading or a value; the view picks its layout by type.
    /// </summary>
    public interface IRftPackageDetailsForDebuggingPurposeModel
    {
    }
}
