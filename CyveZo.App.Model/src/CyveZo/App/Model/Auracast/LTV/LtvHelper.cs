/*
 * Splits an LTV byte array into a dictionary keyed by type byte, with a 1-byte or 2-byte length
 * that counts the type byte plus the value. Parsing stops at the first record that runs past the
 * end, skips zero-length records, and keeps the first value when a type repeats, logging a warning
 * for the later ones.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;

namespace Model.Auracast.LTV
{
    public static class LtvHelper
    {
        static readonly ILogger Logger = LogProvider.LogManager.GetLogger(typeof(LtvHelper));

        public static IDictionary<byte, byte[]> ParseLtv(byte[] ltvData, int lengthSize=1, bool lengthSizeBigEndian=false)
        {
            var ltv = new Dictionary<byte, byte[]>();
            if (ltvData == null)
            {
                return ltv;
            }
            var start = 0;
            while (start < ltvData.Length)
            {
                var ltvLength = GetLtvLength(ltvData, start, lengthSize, lengthSizeBigEndian);

                // Stops before a record whose declared length runs past the last byte. For
                // example, at start 0 in a 4-byte array, a length of 3 gives 3 > 3, which is
                // false, so it parses, while a length of 4 breaks.
                if (start + (Math.Max(1, ltvLength)) > ltvData.Length - 1)
                {
                    break;
                }

                var type = ltvData[start + lengthSize];
                if (ltvLength > 0)
                {
                    var value = ltvData.AsSpan(start + lengthSize + 1, ltvLength - 1).ToArray();
                    if (ltv.ContainsKey(type))
                    {
                        Logger.Warn("Dictionary already contains key={0}", type);
                    }
                    else
                    {
                        ltv.Add(type, value);
                    }
                }
                // Moves past the length field and the bytes it counts; a zero length moves by
                // lengthSize only.
                start += ltvLength + lengthSize;
            }
            return ltv;
        }

        public static int GetLtvLength(byte[] ltvData, int ltvStart = 0, int lengthSize=1, bool bigEndian = false)
        {
            if (lengthSize == 1)
            {
                return ltvData[ltvStart];
            }
            if (bigEndian == false)
            {
                return BinaryPrimitives.ReadUInt16LittleEndian(ltvData.AsSpan(ltvStart, lengthSize));
            }
            return BinaryPrimitives.ReadUInt16BigEndian(ltvData.AsSpan(ltvStart, lengthSize));
        }
    }
}
