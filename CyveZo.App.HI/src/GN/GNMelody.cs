/*
 * Holds one melody byte. It is read from the first data byte, with 0 when there is none, and
 * written padded with zeros to the characteristic's declared size.
 */
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNMelody : PlatformProperty
    {
        public byte GetMelody()
        {
            if (Data != null && Data.Length > 0)
            {
                return Data[0];
            }
            return 0;
        }

        public async Task SetMelody(byte melody)
        {
            // The size comes from the server description for this UUID, or is 1 byte when no entry
            // is found.
            var data = new byte[platform.ServerDescription.LookupCharacteristicsByUUID(UUID)?.Size ?? 1];
            data[0] = melody;
            await Write(data);
        }

        public override string ToString()
        {
            return GetMelody().ToString();
        }
    }
}
