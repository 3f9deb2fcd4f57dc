/*
 * Appends one length-type-value record to a byte array and returns a new array each time, so calls
 * can be chained to build an LTV block. The length byte counts the type byte plus the value.
 */
using System;

namespace Model.Auracast.LTV
{
    public static class LtvExtensions
    {
        private const int LStart = 0;
        private const int TStart = LStart + 1;
        private const int VStart = TStart + 1;

        public static byte[] AddLtvStructure(this byte[] existingLtv, byte type, byte[] value)
        {
            if (value == null || value == Array.Empty<byte>())
                return existingLtv;

            if (existingLtv == null)
            {
                existingLtv = Array.Empty<byte>();
            }

            var newStructureLength = value.Length + 1/*for type*/;

            var allValues = new byte[existingLtv.Length + newStructureLength + 1/*for length field itself*/];
            Buffer.BlockCopy(existingLtv, 0, allValues, 0, existingLtv.Length);

            var existingLtvLength = existingLtv.Length;
            // Example: adding type 0x02 with a 3-byte value to a 4-byte array gives 9 bytes, with
            // 4 at index 4, the type at index 5 and the value at indexes 6 to 8.
            allValues[existingLtvLength] = (byte)(newStructureLength);
            allValues[existingLtvLength + 1] = type;
            Buffer.BlockCopy(value, 0, allValues, existingLtvLength + 2, value.Length);
            return allValues;
        }
    }
}
