using System;

namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// Reads the receiver detection data of a receiver-in-ear instrument. The layout of this build:
    /// a format byte (1), the type of the current receiver, then a CRC-8 (polynomial 0x07, start 0)
    /// over the bytes before it.
    /// </summary>
    public static class ReceiverDataParser
    {
        private const byte SupportedFormat = 1;
        private const int Length = 3;

        /// <exception cref="NotSupportedException">data missing, too short or of another format</exception>
        /// <exception cref="CrcVerificationException">the checksum does not match</exception>
        public static ReceiverParseResult Parse(byte[] data)
        {
            if (data == null || data.Length < Length || data[0] != SupportedFormat)
            {
                throw new NotSupportedException("Receiver detection data of an unknown format");
            }
            if (Crc8(data, Length - 1) != data[Length - 1])
            {
                throw new CrcVerificationException("Receiver detection data fails its CRC");
            }
            var receiverType = Enum.IsDefined(typeof(ReceiverType), (int)data[1]) ? (ReceiverType)data[1] : ReceiverType.Unknown;
            return new ReceiverParseResult { CurrentReceiverData = new EPAFitmapChannelData { ReceiverType = receiverType } };
        }

        internal static byte Crc8(byte[] data, int count)
        {
            byte crc = 0;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
                }
            }
            return crc;
        }
    }
}
