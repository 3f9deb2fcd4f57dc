using System;

namespace BLE.HI.BaseTypes
{
    /// <summary>
    /// Converts between <see cref="GainInfoBLE"/> and the gain-data bytes of each device family.
    /// No file holds the device layouts, so these are the ones of this build, sized as the gain
    /// properties slice them:
    /// P4/P5, 3 bytes: bass, treble, cutoff selector.
    /// P6, 12 bytes: bass, middle, treble, then 9 handles of one byte each (soft offset in the high
    /// nibble, loud offset in the low nibble, both signed).
    /// Dooku, 13 bytes: as P6 with 10 handles.
    /// OTC, 24 bytes: bass, middle, treble, crossover selectors (low in the low nibble, high in the
    /// high nibble), then 10 handles of two signed bytes, soft then loud.
    /// Gains are signed bytes. Data shorter than its layout gives the family's defaults.
    /// </summary>
    public static class GainDataUtility
    {
        private const int P4P5Length = 3;
        private const int P6Length = 12;
        private const int DookuLength = 13;
        private const int OTCLength = 24;
        private const int BandCount = 3;

        /// <summary>
        /// P4/P5 bands step by 1 over -24..24; P6 and Dooku bands step by 4 over the same span, so
        /// a value maps to the nearest of the -6..6 steps (halves away from zero).
        /// </summary>
        public static int ConvertValueFromP4P5RangeToP6D1Range(int value)
        {
            return (int)Math.Round(value / 4.0, MidpointRounding.AwayFromZero);
        }

        public static GainInfoBLE CreateGainInfoFromGainDataP4P5(byte[] data)
        {
            var info = GainInfoBLE.Default(false, false, 0);
            if (data != null && data.Length >= P4P5Length)
            {
                info.Bass = (sbyte)data[0];
                info.Treble = (sbyte)data[1];
                info.CutoffFrequencySelector = data[2];
            }
            return info;
        }

        public static GainInfoBLE CreateGainInfoFromGainDataP6(byte[] data) => FromNibbleHandles(data, P6Length, 9);

        public static GainInfoBLE CreateGainInfoFromGainDataDooku(byte[] data) => FromNibbleHandles(data, DookuLength, 10);

        public static GainInfoBLE CreateGainInfoFromGainDataWolverine(byte[] data)
        {
            var info = GainInfoBLE.Default(true, true, 10);
            if (data != null && data.Length >= OTCLength)
            {
                ReadBands(info, data);
                info.CrossoverFrequencyLowSelector = (byte)(data[3] & 0x0F);
                info.CrossoverFrequencyHighSelector = (byte)(data[3] >> 4);
                for (int i = 0; i < info.GainHandles.Length; i++)
                {
                    info.GainHandles[i] = new GainHandle((sbyte)data[4 + 2 * i], (sbyte)data[5 + 2 * i]);
                }
            }
            return info;
        }

        /// <summary>
        /// Bytes in the layout of the info's family (P4/P5, P6 or Dooku).
        /// </summary>
        public static byte[] CreateGainDataFromGainInfo(GainInfoBLE info)
        {
            if (info.IsP4P5)
            {
                return new[] { (byte)info.Bass, (byte)info.Treble, info.CutoffFrequencySelector };
            }
            var data = new byte[BandCount + info.GainHandles.Length];
            WriteBands(info, data);
            for (int i = 0; i < info.GainHandles.Length; i++)
            {
                var handle = info.GainHandles[i];
                data[BandCount + i] = (byte)(((handle.SoftOffset & 0x0F) << 4) | (handle.LoudOffset & 0x0F));
            }
            return data;
        }

        public static byte[] CreateGainDataFromGainInfoOTC(GainInfoBLE info)
        {
            var data = new byte[OTCLength];
            WriteBands(info, data);
            data[3] = (byte)((info.CrossoverFrequencyHighSelector << 4) | (info.CrossoverFrequencyLowSelector & 0x0F));
            for (int i = 0; i < Math.Min(10, info.GainHandles.Length); i++)
            {
                data[4 + 2 * i] = (byte)info.GainHandles[i].SoftOffset;
                data[5 + 2 * i] = (byte)info.GainHandles[i].LoudOffset;
            }
            return data;
        }

        private static GainInfoBLE FromNibbleHandles(byte[] data, int length, byte handles)
        {
            var info = GainInfoBLE.Default(true, false, handles);
            if (data != null && data.Length >= length)
            {
                ReadBands(info, data);
                for (int i = 0; i < handles; i++)
                {
                    byte b = data[BandCount + i];
                    info.GainHandles[i] = new GainHandle(SignedNibble(b >> 4), SignedNibble(b));
                }
            }
            return info;
        }

        private static sbyte SignedNibble(int value)
        {
            value &= 0x0F;
            return (sbyte)(value >= 8 ? value - 16 : value);
        }

        private static void ReadBands(GainInfoBLE info, byte[] data)
        {
            info.Bass = (sbyte)data[0];
            info.Middle = (sbyte)data[1];
            info.Treble = (sbyte)data[2];
        }

        private static void WriteBands(GainInfoBLE info, byte[] data)
        {
            data[0] = (byte)info.Bass;
            data[1] = (byte)info.Middle;
            data[2] = (byte)info.Treble;
        }
    }
}
