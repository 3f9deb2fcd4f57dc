
/*
 * Returns the first data byte as the unmute microphone attenuation, or 0 without data; ToString
 * right-aligns it in three characters, e.g. "Microphone:   5".
 */
namespace BLE.HI.GN
{
    public class GNUnmuteDefault : PlatformProperty
    {
        public byte GetUnmuteMicrophoneAttenuation()
        {
            byte result = 0;

            if ((Data != null) && (Data.Length != 0))
            {
                result = Data[0];
            }

            return result;
        }

        public override string ToString()
        {
            return $"Microphone: {GetUnmuteMicrophoneAttenuation(),3}";
        }
    }
}
