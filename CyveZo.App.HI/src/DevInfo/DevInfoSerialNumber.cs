/*
 * Exposes the serial number as a string and as a nibble-packed integer.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.DevInfo
{
    public class DevInfoSerialNumber : StringProperty
    {
        public string GetSerialNumber()
        {
            return GetString();
        }

        /// <summary>
        /// Walks the bytes from last to first, shifting four bits per byte, so "12" gives 0x21;
        /// beyond 16 bytes, the digits at the string's end are shifted out.
        /// </summary>
        public ulong ToLong()
        {
            ulong res = 0;
            if (Data!=null)
            {
                for (int i = 0; i < Data.Length; i++)
                {
                    res <<= 4;
                    var current = (ulong) (Data[Data.Length - i - 1] - '0');
                    res |= current;
                }
            }

            return res;
        }
    }
}
