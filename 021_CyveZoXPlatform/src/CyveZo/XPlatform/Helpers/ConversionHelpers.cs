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
    }
}
