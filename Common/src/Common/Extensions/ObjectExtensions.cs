using System;
using System.Text;

namespace Common.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The bytes of a value as a device expects it: byte and sbyte as one byte, bool as 1 or 0,
        /// other integers little-endian in their own width, text as UTF-8, byte arrays as they are.
        /// </summary>
        public static byte[] ToBytes(this object value)
        {
            switch (value)
            {
                case byte[] bytes:
                    return bytes;
                case byte b:
                    return new[] { b };
                case sbyte s:
                    return new[] { (byte)s };
                case bool flag:
                    return new[] { flag ? (byte)1 : (byte)0 };
                case short s16:
                    return LittleEndian(BitConverter.GetBytes(s16));
                case ushort u16:
                    return LittleEndian(BitConverter.GetBytes(u16));
                case int s32:
                    return LittleEndian(BitConverter.GetBytes(s32));
                case uint u32:
                    return LittleEndian(BitConverter.GetBytes(u32));
                case long s64:
                    return LittleEndian(BitConverter.GetBytes(s64));
                case ulong u64:
                    return LittleEndian(BitConverter.GetBytes(u64));
                case string text:
                    return Encoding.UTF8.GetBytes(text);
                default:
                    throw new ArgumentException("No byte form for " + (value?.GetType().Name ?? "null"), nameof(value));
            }
        }

        private static byte[] LittleEndian(byte[] bytes)
        {
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
