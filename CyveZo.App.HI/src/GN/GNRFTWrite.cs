/*
 * Does no decoding of its own; ToString returns a fixed label.
 */
namespace BLE.HI.GN
{
    public class GNRFTWrite : PlatformProperty
    {

        public override string ToString()
        {
            return "GNR Write";
        }
    }
}
