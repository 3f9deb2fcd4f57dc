/*
 * Appends one length-type-value record to a byte array by copying the existing bytes into a new
 * array two bytes longer than the two inputs combined.
 */
using System;

namespace Gandalf.Auracast;

public static class LtvExtensions
    {
        private const int LStart = 0;
        private const int TStart = 1;
        private const int VStart = 2;

        public static byte[] AddLtv(this byte[] existingLtv, byte type, byte[] value)
        {
            if (value == null || value == Array.Empty<byte>())
            {
                return Array.Empty<byte>();
            }
            if (existingLtv == null)
            {
                existingLtv = Array.Empty<byte>();
            }

            var newLtv = new byte[LStart + existingLtv.Length + value.Length + VStart];
            
            Buffer.BlockCopy(src: existingLtv, srcOffset: 0, dst: newLtv, dstOffset: 0, count: existingLtv.Length);
            // The length byte counts the type byte plus the value. For example, an empty
            // existingLtv with type 0x01 and value [0xAA, 0xBB] yields [0x03, 0x01, 0xAA, 0xBB]. A
            // value longer than 254 bytes wraps in the byte cast.
            var byteCount = (byte)(TStart + value.Length);
            newLtv[LStart + existingLtv.Length] = byteCount;
            newLtv[TStart + existingLtv.Length] = type;
            Buffer.BlockCopy(src: value, srcOffset: 0, dst: newLtv, dstOffset: existingLtv.Length + VStart, count: value.Length);
            return newLtv;
        }
    }
