/*
 * Formats the inherited Data bytes as colon-separated uppercase hex pairs: {0x01, 0xAB} gives
 * "01:AB", while null or empty Data gives "".
 */
using System;
namespace BLE.HI
{
    public class ByteArrayProperty : PlatformProperty
    {
        public string GetByteArray()
        {
            if (Data != null && Data.Length > 0)
            {
                return BitConverter.ToString(Data).Replace("-", ":");
            }
            return "";
        }

        public override string ToString()
        {
            return GetByteArray();
        }
	}
}
