/*
 * Does no decoding; ToString defers to the data array's own ToString, which for a byte array gives
 * its type name.
 */
namespace BLE.HI.GN
{
    public class GNRieDetectData : PlatformProperty
    {
        public override string ToString()
        {
            return Data.ToString();
        }
    }
}
