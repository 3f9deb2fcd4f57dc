/*
 * Declares one call to show information that the device is bonded.
 */
namespace Gandalf.ROS.Common
{
    public interface IDeviceBondedHandler
    {
        void ShowDeviceBondedInfo();
    }
}
