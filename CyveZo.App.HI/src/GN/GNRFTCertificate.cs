/*
 * Does no decoding of its own; ToString returns a fixed label.
 */
namespace BLE.HI.GN
{
    public class GNRFTCertificate : PlatformProperty
    {
        public override string ToString()
        {
            return "The RFT Certificate";
        }

    }
}
