/*
 * Splits a buffer of length-type-value records into a map from type byte to value bytes. Each
 * length field is read through GetLtvLength as one byte or as a two-byte little- or big-endian
 * value.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using DRANOZA.Fitting.HIApp.Helper;
using CyveZo.App.Common.Logging;
using CyveZo.App.HI;

namespace Gandalf.Auracast;

public static class Parsers
{
    private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<LTVParser>();

    public static IDictionary<byte, byte[]> ParseLtv(byte[] ltvData, int lengthSize = 1, bool lengthSizeBigEndian = false)
    {
        var retData = new Dictionary<byte, byte[]>();
        if (ltvData == null) return retData;
        var pos = 0;

        // Each length covers the type byte and the value but not the length field, so the cursor
        // advances by length plus lengthSize. For example, [0x03, 0x01, 0xAA, 0xBB] maps 0x01 to
        // [0xAA, 0xBB] and moves pos from 0 to 4.
        while (pos < ltvData.Length)
        {
            var length = GetLtvLength(ltvData, pos, lengthSize, lengthSizeBigEndian);
            // Not enough data to contain type field
            if (pos + Math.Max(1, length) > ltvData.Length - 1)
                break;

            var type = ltvData[pos + lengthSize];

            // A zero length adds no entry, and a repeated type keeps its first value and logs a
            // warning.
            if (length > 0)
            {
                var value = ltvData.AsSpan(pos + lengthSize + 1, length - 1).ToArray();
                if (retData.ContainsKey(type))
                    Logger.Warn("Dictionary already contains key={0}", type);
                else
                    retData.Add(type, value);
            }

            pos += length + lengthSize;
        }

        return retData;
    }

    public static int GetLtvLength(byte[] ltvData, int ltvStart, int lengthSize, bool bigEndian = false)
    {
        if (lengthSize == 1)
        {
            return ltvData[ltvStart];
        }

        // Any lengthSize other than 1 reads a 16-bit value from the first two bytes at ltvStart.
        if (!bigEndian)
        {
            return BinaryPrimitives.ReadUInt16LittleEndian(ltvData.AsSpan(ltvStart, lengthSize));
        }

        return BinaryPrimitives.ReadUInt16BigEndian(ltvData.AsSpan(ltvStart, lengthSize));
    }
}
