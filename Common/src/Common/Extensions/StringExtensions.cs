using System;
using System.Text;

namespace Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The longest start of the text whose UTF-8 form fits in maxBytes, never cutting a
        /// character in two.
        /// </summary>
        public static string TruncateToByteSize(this string value, int maxBytes)
        {
            if (value == null || Encoding.UTF8.GetByteCount(value) <= maxBytes)
            {
                return value;
            }
            var result = new StringBuilder();
            int bytes = 0;
            for (int i = 0; i < value.Length; i++)
            {
                int length = char.IsHighSurrogate(value[i]) && i + 1 < value.Length ? 2 : 1;
                int size = Encoding.UTF8.GetByteCount(value.Substring(i, length));
                if (bytes + size > maxBytes)
                {
                    break;
                }
                result.Append(value, i, length);
                bytes += size;
                i += length - 1;
            }
            return result.ToString();
        }

        /// <summary>
        /// The bytes a text of hex digit pairs stands for ("1A0F" gives 0x1A, 0x0F).
        /// </summary>
        public static byte[] HexStringToByteArray(this string hex)
        {
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("Odd number of hex digits");
            }
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return bytes;
        }
    }
}
