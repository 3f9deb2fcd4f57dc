using System;
using System.Text;

namespace Common.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// The UTF-8 text before the first zero byte (all of it when there is none).
        /// </summary>
        public static string ZeroTerminatedStringToString(this byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            int end = Array.IndexOf(data, (byte)0);
            return Encoding.UTF8.GetString(data, 0, end < 0 ? data.Length : end);
        }
    }
}
