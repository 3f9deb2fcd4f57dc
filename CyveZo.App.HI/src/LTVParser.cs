/*
 * Splits a byte buffer into entries where one length byte counts the type byte plus the value
 * bytes, and returns them as a type-to-value map.
 */
using Common.DataStructures;
using Common.Logging;
using System;
using System.Collections.Generic;

namespace BLE.HI
{
    public class LTVParser
    {
        protected static readonly ILogger Logger = LogProvider.LogManager.GetLogger<LTVParser>();

        public static IDictionary<byte, byte[]> Parse(byte[] data)
        {
            if (data == null)
                return null;

            var result = new Dictionary<byte, byte[]>();

            int currentIndex = 0;
            while (currentIndex < data.Length)
            {
                var typeLength = data[currentIndex];
                // Example: [03,0A,11,22,01,0B] gives 0A to [11,22], then 0B to an empty value,
                // ending at index 6. A zero length byte still needs its type byte present but adds
                // nothing and advances one byte.
                var strictlPositiveTypeLength = Math.Max(1, (int)typeLength);
                var dataLength = typeLength > 0 ? typeLength - 1 : 0;

                // Sanity check for each property description (Type/Length/Value)
                if ((currentIndex + strictlPositiveTypeLength) > data.Length - 1)
                    break;

                var propertyType = data[currentIndex + 1];
                if (typeLength > 0)
                {
                    var propertyValue = ByteHelper.GetRange(data, currentIndex + 2, dataLength);

                    // On a repeated type the first value is kept and later ones only logged.
                    if (result.ContainsKey(propertyType))
                    {
                        Logger.Warn("Dictionary already contains key={0}", propertyType);
                    }
                    else
                    {
                        result.Add(propertyType, propertyValue);
                    }
                }

                // A truncated trailing entry stops the loop and earlier entries are still
                // returned; null input returns null.
                currentIndex += typeLength + 1;
            }

            return result;
        }
    }
}
