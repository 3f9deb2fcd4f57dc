/*
 * Carries the RftId passed to the package details view model; it can be set only from within this
 * assembly.
 */
namespace Gandalf.ROS.UpdatesAndRequests
{
    public class RftPackageDetailsForDebuggingPurposeViewModelParameter
    {
        public string RftId
        {
            get;
            internal set;
        }
    }
}
