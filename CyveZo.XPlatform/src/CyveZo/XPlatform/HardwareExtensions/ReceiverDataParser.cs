using System;

namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// Reads the receiver detection data of a receiver-in-ear instrument. The layout of this build:
    /// a format byte (1); the current receiver: type (1 byte), serial number (4, little-endian);
    /// the fitted receiver alike; a status byte (bits from the lowest: receiver attached, receiver
    /// CRC valid, ROM version supported, side changed, power level changed, type changed); then a
    /// CRC-8 (polynomial 0x07, start 0) over the bytes before it.
    /// </summary>
    public static class ReceiverDataParser
    {
        private const byte SupportedFormat = 1;
        private const int Length = 13;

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
            var status = data[11];
            return new ReceiverParseResult
            {
                CurrentReceiverData = ReadChannel(data, 1),
                FittedReceiverData = ReadChannel(data, 6),
                Status = new ReceiverStatus
                {
                    IsReceiverAttached = (status & 0x01) != 0,
                    IsCRCValid = (status & 0x02) != 0,
                    IsRomVersionSupported = (status & 0x04) != 0,
                    IsSideChanged = (status & 0x08) != 0,
                    IsPowerLevelChanged = (status & 0x10) != 0,
                    IsReceiverTypeChanged = (status & 0x20) != 0,
                }
            };
        }

        private static EPAFitmapChannelData ReadChannel(byte[] data, int offset)
        {
            var receiverType = Enum.IsDefined(typeof(ReceiverType), (int)data[offset]) ? (ReceiverType)data[offset] : ReceiverType.Unknown;
            var serialNumber = (uint)(data[offset + 1] | data[offset + 2] << 8 | data[offset + 3] << 16 | data[offset + 4] << 24);
            return new EPAFitmapChannelData { ReceiverType = receiverType, SerialNumber = serialNumber };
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
