/*
 * Holds one LED setting byte. Reading returns the first cached byte, or 0 when there is none, and
 * writing pads the byte with zeros to the characteristic's declared size.
 */
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNLed : PlatformProperty
    {
        public byte GetLed()
        {
            if (Data != null && Data.Length > 0)
            {
                return Data[0];
            }
            return 0;
        }

        public async Task SetLed(byte led)
        {
            // The buffer length comes from the server description entry for this UUID, or is 1
            // byte when no entry is found.
            var data = new byte[platform.ServerDescription.LookupCharacteristicsByUUID(UUID)?.Size ?? 1];
            data[0] = led;
            await Write(data);
        }

        public override string ToString()
        {
            return GetLed().ToString();
        }
    }
}
