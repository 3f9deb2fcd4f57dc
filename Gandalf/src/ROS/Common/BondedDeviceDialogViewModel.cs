/*
 * A dialog view model that adds nothing to its DialogViewModel base.
 */
using Gandalf.ROS.RSR;
using Gandalf.ViewModels;

namespace Gandalf.ROS.Common
{
    public class BondedDeviceDialogViewModel : DialogViewModel
    {
        public BondedDeviceDialogViewModel()
        {

        }

    }
}
