/*
 * Returns the serial as a string, or packs its bytes into a number.
 */
namespace BLE.HI
{
    public class DevInfoSerialNumber : StringProperty
    {
        public string GetSerialNumber()
        {
            return GetString();
        }

        /// <summary>
        /// Takes each byte minus 0x30 as one nibble, starting from the last byte. So "12" (0x31,
        /// 0x32) gives 0x2 and then 0x21, and beyond 16 bytes the earliest nibbles shift out.
        /// </summary>
        public ulong ToLong()
        {
            ulong value = 0x0;
            if (Data != null)
            {
                for (int i = 0; i < Data.Length; i++)
                {
                    value <<= 4;
                    ulong serialByte = (ulong)(Data[Data.Length - i - 1] - 0x30);
                    value |= serialByte;
                }
            }
            return value;
        }
    }
}
