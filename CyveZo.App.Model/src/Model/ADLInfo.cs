/*
 * Holds a ushort timestamp with a raw byte payload and renders both for logging, showing the bytes
 * as colon-separated hex pairs, so {0x0A, 0xFF} prints as "0A:FF" and null data prints as an empty
 * string.
 */
using System;

namespace Model
{
    public class ADLInfo
    {
        #region Properties

        public ushort Timestamp { get; set; }

        public byte[] ADLData { get; set; }

        public ADLInfo(ushort timestamp, byte[] adlData)
        {
            Timestamp   = timestamp;
            ADLData     = adlData;
        }

        public static ADLInfo Default()
        {
            return new ADLInfo(0, null);
        }

        static string ByteArrayToString(byte[] ba)
        {
            if (ba == null) return "";
            return BitConverter.ToString(ba).Replace("-", ":");
        }

        public override string ToString()
        {
            return string.Format("(Timestamp={0}, ADLData=\"{1}\")", Timestamp, ByteArrayToString(ADLData));
        }

        #endregion
    }
}
