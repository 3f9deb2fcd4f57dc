using System;

namespace Common.DataStructures
{
    /// <summary>
    /// Small helpers for byte arrays read from devices.
    /// </summary>
    public static class ByteHelper
    {
        /// <summary>
        /// A copy of count bytes from index; throws when the range leaves the array.
        /// </summary>
        public static byte[] GetRange(byte[] data, int index, int count)
        {
            var result = new byte[count];
            Array.Copy(data, index, result, 0, count);
            return result;
        }
    }
}
