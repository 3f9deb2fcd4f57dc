/*
 * Lists flow actions numbered 1 to 4: install RFT or RFU, remove options or data.
 */
namespace Gandalf.ROS
{
    public enum RfxFlowAction
    {
       InstallRft = 1,
       InstallRfu = 2,
       RemoveAllUserOptions = 3,
       RemoveAllUserData = 4
    }
}
