/*
 * Reads two speech-noise ratio bytes, labelled own and other, and formats both right-aligned for
 * diagnostics.
 */
namespace BLE.HI.GN
{
    public class GNSpeechNoiseRatio : PlatformProperty
    {
        /// <summary>
        /// Both values need exactly two bytes: own in byte 0, other in byte 1.
        /// </summary>
        public byte GetOwnSpeechNoiseRatio()
        {
            if (Data != null && Data.Length == 2)
            {
                return Data[0];
            }
            // Any other length, including a single byte, gives 0, so a zero reading and missing
            // data look the same.
            return 0;
        }

        public byte GetOtherSpeechNoiseRatio()
        {
            if (Data != null && Data.Length == 2)
            {
                return Data[1];
            }
            return 0;
        }

        public override string ToString()
        {
            return string.Format("Own   HI: {0,3}\nOther HI: {1,3}", GetOwnSpeechNoiseRatio(), GetOtherSpeechNoiseRatio());
        }
    }
}
