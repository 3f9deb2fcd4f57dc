
/*
 * Splits a three-byte cached value into vent configuration, tube length and dome size, one byte
 * each at offsets 0, 1 and 2, and formats them as a right-aligned table.
 */
namespace BLE.HI.GN
{
    public class GNEarPieceConfiguration : PlatformProperty
    {
        public int GetVentConfiguration()
        {
            // All three fields require exactly 3 bytes; any other length reads as 0.
            if (Data != null && Data.Length == 3)
            {
                return Data[0];
            }

            return 0;
        }

        public int GetTubeLength()
        {
            if (Data != null && Data.Length == 3)
            {
                return Data[1];
            }

            return 0;
        }
        public int GetDomeSize()
        {
            if (Data != null && Data.Length == 3)
            {
                return Data[2];
            }

            return 0;
        }
        public override string ToString()
        {
            // Each value is padded to width 3, so a missing value prints as two spaces followed by
            // 0.
            return string.Format("Vent Configuration: {0,3}\nTube Length       : {1,3}\nDome Size         : {2,3}", GetVentConfiguration(), GetTubeLength(), GetDomeSize());
        }
    }
}
