using System;

namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// The cloud carries binary identifiers (HIID, Bluetooth address, challenges) as Base64 text.
    /// A null value stays null.
    /// </summary>
    public static class ConversionHelpers
    {
        public static byte[] GetBytesFromBase64EncodedString(this string value)
        {
            return value == null ? null : Convert.FromBase64String(value);
        }

        public static string GetBase64StringFromBytes(this byte[] value)
        {
            return value == null ? null : Convert.ToBase64String(value);
        }
    }
}
