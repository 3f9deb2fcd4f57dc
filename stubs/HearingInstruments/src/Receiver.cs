// Stand-in for a hearing instrument (a device that can't be had here): the receiver in the wearer's ear, as the instrument detects it and checks it against the fitted one.
using System;
using System.Collections.Generic;

namespace HearingInstruments
{
    public sealed partial class Instrument
    {
        private const string ReceiverDetection = "Receiver in ear detect data";

        /// <summary>
        /// The receiver the instrument was fitted with.
        /// </summary>
        private const int FittedReceiver = 1;

        /// <summary>
        /// The wearer puts receiver N on the instrument (receivers 1 to 4 are of power level N;
        /// 0 takes the receiver off); it was fitted with receiver 1.
        /// </summary>
        public void SetReceiver(int receiver)
        {
            lock (_sync)
            {
                Changed(_settings.Write(_settings[ReceiverDetection], ReceiverDetectionData(IsLeft, receiver)));
            }
        }

        /// <summary>
        /// What the instrument reads from its receiver and from its fitting: format 1; the
        /// attached receiver's type (0, a plain one) and serial number (0 when none is
        /// attached), the fitted receiver's alike; its checks (bits from the lowest: attached, the
        /// receiver's CRC valid, its ROM version supported, side changed, power level changed,
        /// type changed); a CRC-8 (polynomial 0x07) of the bytes before it.
        /// </summary>
        private static byte[] ReceiverDetectionData(bool left, int receiver)
        {
            uint Serial(int n) => (uint)((left ? 1000 : 2000) + n);
            var data = new List<byte> { 1, 0 };
            data.AddRange(BitConverter.GetBytes(receiver == 0 ? 0u : Serial(receiver)));
            data.Add(0);
            data.AddRange(BitConverter.GetBytes(Serial(FittedReceiver)));
            data.Add((byte)(receiver == 0 ? 0 : receiver == FittedReceiver ? 0x07 : 0x17));
            byte crc = 0;
            foreach (var b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
                }
            }
            data.Add(crc);
            return data.ToArray();
        }
    }
}
