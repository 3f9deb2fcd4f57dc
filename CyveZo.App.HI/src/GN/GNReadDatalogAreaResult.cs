/*
 * Decodes a data logging area whose layout depends on its length. The 40-byte layout holds total
 * and per-preset use time; the 12-byte layout holds total use time and a timer progress word. Each
 * 32-bit word is read with BitConverter, and most have their 16-bit halves swapped before use;
 * use-time words are then capped and scaled to seconds. Data of any other length yields zero for
 * every value. ToString lists the total, whichever per-preset or timer lines apply, and the local
 * and remote satisfy progress.
 */
using System;
using System.Text;

namespace BLE.HI.GN
{
    public class GNReadDatalogAreaResult : PlatformProperty
    {
        private static readonly string[] LABELS_FOR_PRESETS = new string[] { "P1", "P2", "P3", "P4", "AP", "SAS", "BTB" };

        private const int NB_OF_HI_PRESETS = 7;
        private const byte DATA_LOGGING_AREA_LENGTH_P4_P5 = 40;
        private const byte DATA_LOGGING_AREA_LENGTH_P6 = 12;
        private const byte TOTAL_USE_TIME_DWORD_OFFSET = 0;
        private const byte USE_TIME_PER_PRESET_DWORD_OFFSET = 1;
        private const byte TIMER_PROGRESS_DWORD_OFFSET = 1;
        private const byte SATISFY_PROGRESS_DWORD_OFFSET_P4_P5 = 9;
        private const byte SATISFY_PROGRESS_DWORD_OFFSET_P6 = 2;

        private const UInt32 SATISFY_PROGRESS_LOCAL_MASK = 0x0000FFFF;
        private const UInt32 SATISFY_PROGRESS_REMOTE_MASK = 0xFFFF0000;

        private UInt32 SwapWords(UInt32 value)
        {
            // Exchanges the two 16-bit halves, so 0x00010002 becomes 0x00020001.
            return ((value & SATISFY_PROGRESS_LOCAL_MASK) << 16) + ((value & SATISFY_PROGRESS_REMOTE_MASK) >> 16);
        }

        private UInt32 Crop32Bit(UInt32 value)
        {
            // Any value with the top bit set is clamped to 0x7FFFFFFF before scaling.
            return (value & 0x80000000) > 0 ? 0x7FFFFFFF : value;
        }

        private UInt32 CoyoteTime2Seconds(UInt32 coyoteTime)
        {
            // Each unit counts as 4.99968 seconds, truncated; for example, 720 units give 3599.77,
            // which becomes 3599 seconds.
            return (UInt32)(Crop32Bit(coyoteTime) * 4.99968);
        }

        public UInt32 GetTotalUseTime()
        {
            // Data is object is a null check; only the two known lengths are decoded.
            if (Data is object && (this.IsP4P5() || this.IsP6()))
            {
                UInt32 coyoteTime = BitConverter.ToUInt32(Data, 0);
                UInt32 swappedCoyoteTime = this.SwapWords(coyoteTime);
                return this.CoyoteTime2Seconds(swappedCoyoteTime);
            }
            return 0;
        }

        private bool IsP4P5()
        {
            return Data != null && Data.Length == DATA_LOGGING_AREA_LENGTH_P4_P5;
        }

        private bool IsP6()
        {
            return Data != null && Data.Length == DATA_LOGGING_AREA_LENGTH_P6;
        }

        public bool IsUseTimePerPresetSupported
        {
            get { return this.IsP4P5(); }
        }

        public UInt32 GetUseTimePerPreset(byte presetIndex)
        {
            if (this.IsUseTimePerPresetSupported && presetIndex < NB_OF_HI_PRESETS)
            {
                // Preset words follow the total word, so preset i sits at byte (1 + i) * 4, and
                // preset 6 is bytes 28-31 of the 40-byte area.
                UInt32 singlePresetCoyoteTime = BitConverter.ToUInt32(Data, (USE_TIME_PER_PRESET_DWORD_OFFSET + presetIndex) * 4);
                UInt32 swappedSinglePresetCoyoteTime = this.SwapWords(singlePresetCoyoteTime);
                return this.CoyoteTime2Seconds(swappedSinglePresetCoyoteTime);
            }
            return 0;
        }

        public bool IsTimerProgressSupported
        {
            get { return this.IsP6(); }
        }

        public UInt32 GetTimerProgress()
        {
            if (this.IsTimerProgressSupported)
            {
                // This is word 1 (bytes 4-7) of the 12-byte layout; its halves are swapped, but it
                // is not converted to seconds.
                UInt32 value = BitConverter.ToUInt32(Data, TIMER_PROGRESS_DWORD_OFFSET * 4);
                return this.SwapWords(value);
            }
            return 0;
        }

        private UInt32 GetSatisfyProgress()
        {
            if (this.IsP4P5())
            {
                // This is word 9 (bytes 36-39) in the 40-byte layout and word 2 (bytes 8-11) in
                // the 12-byte one; the word is returned unswapped.
                return BitConverter.ToUInt32(Data, SATISFY_PROGRESS_DWORD_OFFSET_P4_P5 * 4);
            }
            else if (this.IsP6())
            {
                return BitConverter.ToUInt32(Data, SATISFY_PROGRESS_DWORD_OFFSET_P6 * 4);
            }
            return 0;
        }

        public UInt16 GetSatisfyProgressLocal()
        {
            return (UInt16)(this.GetSatisfyProgress() & SATISFY_PROGRESS_LOCAL_MASK);
        }

        public UInt16 GetSatisfyProgressRemote()
        {
            // Remote progress is the high half, moved down by SwapWords before masking. For
            // example, 0x00030005 gives local 0x0005 and remote 0x0003.
            return (UInt16)(this.SwapWords(this.GetSatisfyProgress()) & SATISFY_PROGRESS_LOCAL_MASK);
        }

        private string FormatUseTime(UInt32 useTime)
        {
            // For example, 3661 seconds formats as the raw count followed by 1h01m01s, with the
            // hour field padded to three characters.
            return string.Format("{0,6} {1,3}h{2,2}m{3,2}s", useTime, useTime / 3600, ((useTime % 3600) / 60).ToString("D2"), (useTime % 60).ToString("D2"));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Use Time Tot.: {0}\n", this.FormatUseTime(this.GetTotalUseTime()));
            if (this.IsUseTimePerPresetSupported)
            {
                for (byte i = 0; i < NB_OF_HI_PRESETS; i++)
                {
                    sb.AppendFormat("Use Time {0,-3} : {1}\n", LABELS_FOR_PRESETS[i], this.FormatUseTime(this.GetUseTimePerPreset(i)));
                }
            }
            if (this.IsTimerProgressSupported)
            {
                sb.AppendFormat("Timer Progr. : 0x{0}\n", this.GetTimerProgress().ToString("X8"));
            }
            sb.AppendFormat("Sat Progr Loc: 0x{0}\n", this.GetSatisfyProgressLocal().ToString("X4"));
            sb.AppendFormat("Sat Progr Rem: 0x{0}", this.GetSatisfyProgressRemote().ToString("X4"));

            return sb.ToString();
        }
    }
}
