/*
 * Does no decoding of its own; ToString returns a fixed label.
 */
namespace BLE.HI.GN
{
    public class GNRFTNotify : PlatformProperty
    {

        public override string ToString()
        {
            return "The RFT Notification";
        }
    }
}
