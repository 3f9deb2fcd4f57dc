/*
 * One title entry in the package details list, holding its text.
 */
namespace Gandalf.ROS.UpdatesAndRequests
{
    public class RftPackageDetailsForDebuggingPurposeTitleModel : IRftPackageDetailsForDebuggingPurposeModel
    {
        public string Title
        {
            get;
            set;
        }
    }
}
