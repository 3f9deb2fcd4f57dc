/*
 * One value entry in the package details list, holding its text.
 */
namespace Gandalf.ROS.UpdatesAndRequests
{
    public class RftPackageDetailsForDebuggingPurposeValueModel : IRftPackageDetailsForDebuggingPurposeModel
    {
        public string Value
        {
            get;
            set;
        }
    }
}
