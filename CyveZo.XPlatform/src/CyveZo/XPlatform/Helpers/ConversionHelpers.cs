using System;

namespace CyveZo.XPlatform.Helpers
{
    public static class ConversionHelpers
    {
        /// <summary>
        /// The bytes a Base64 text stands for; null for null.
        /// </summary>
        public static byte[] GetBytesFromBase64EncodedString(this string value)
        {
            return value == null ? null : Convert.FromBase64String(value);
        }

        /// <summary>
        /// The Base64 text of the bytes; null for null.
        /// </summary>
        public static string GetBase64StringFromBytes(this byte[] value)
        {
            return value == null ? null : Convert.ToBase64String(value);
        }
    }
}
