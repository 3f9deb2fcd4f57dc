/*
 * Lists hearing instrument update kinds: RFT, RFU, or not supported.
 */
namespace Gandalf.ROS.Common
{
    public enum HIUpdateItemType
    {
        NotSupported,
        RFT,
        RFU,
    }
}
