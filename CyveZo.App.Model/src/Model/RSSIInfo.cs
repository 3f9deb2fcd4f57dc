/*
 * Holds a signal strength reading as a current value and a moving-average value in dB. Both are
 * clamped on every write through the constructor or the setters, and the percentages are derived
 * on demand. Default, NoSignal and FullSignal build readings at the two ends of the HearingGlobals
 * range. Equality and the hash use only the two stored dB values, so the percentages never need
 * comparing.
 */
using System;

namespace Model
{
    /// <summary>
    /// Both readings are held in -108..-32 dB, which maps to 0..100 percent.
    /// </summary>
    public struct RSSIInfo
    {
        #region Private members
        int currentValuedB;
        int movingAveragedB;
        #endregion

        public int CurrentValuedB
        {
            get
            {
                return currentValuedB;
            }
            set
            {
                // Because of the clamp, the value read back can differ from the one assigned. For
                // example, setting -120 reads back as the no-signal limit.
                currentValuedB = ConvertdBValueToValidRange(value);
            }
        }

        public int CurrentValuePercent
        {
            get
            {
                // Computed on each read from the stored dB value, so it always tracks
                // CurrentValuedB.
                return ConvertRSSIdBToPercent(CurrentValuedB);
            }
        }

        public int MovingAveragedB
        {
            get
            {
                return movingAveragedB;
            }
            set
            {
                movingAveragedB = ConvertdBValueToValidRange(value);
            }
        }

        public int MovingAveragePercent
        {
            get
            {
                return ConvertRSSIdBToPercent(MovingAveragedB);
            }
        }

        /// <summary>
        /// default(RSSIInfo) skips this constructor and holds 0 in both fields.
        /// </summary>
        public RSSIInfo(int currentValuedB, int movingAveragedB)
        {
            this.currentValuedB     = ConvertdBValueToValidRange(currentValuedB);
            this.movingAveragedB    = ConvertdBValueToValidRange(movingAveragedB);
        }

        public static RSSIInfo Default()
        {
            // The bottom of the range; NoSignal returns the same value.
            return new RSSIInfo(HearingGlobals.RSSINoSignalInDb, HearingGlobals.RSSINoSignalInDb);
        }

        public static RSSIInfo NoSignal()
        {
            return Default();
        }

        public static RSSIInfo FullSignal()
        {
            return new RSSIInfo(HearingGlobals.RSSIFullSignalInDb, HearingGlobals.RSSIFullSignalInDb);
        }

        public override string ToString()
        {
            return string.Format("(CurrentValuedB={0}dB, CurrentValuePercent={1}%, MovingAveragedB={2}dB, MovingAveragePercent={3}%)", CurrentValuedB, CurrentValuePercent, MovingAveragedB, MovingAveragePercent);
        }

        private static int ConvertdBValueToValidRange(int dBValue)
        {
            // For example, -120 becomes -108 and -20 becomes -32.
            if (dBValue < HearingGlobals.RSSINoSignalInDb)
                return HearingGlobals.RSSINoSignalInDb;

            if (dBValue > HearingGlobals.RSSIFullSignalInDb)
                return HearingGlobals.RSSIFullSignalInDb;

            return dBValue;
        }

        /// <summary>
        /// The offset 108 and span 76 are written out here rather than read from HearingGlobals.
        /// The percent scale only lines up with the clamp while those limits stay at -108 and -32.
        /// </summary>
        private static int ConvertRSSIdBToPercent(int valuedB)
        {
            // Only reachable through default(RSSIInfo). Without this check, 0 would give round(100
            // × 108 / 76) = 142 percent.
            if (valuedB == 0)
                return 0;

            // (value + 108) / 76 over the clamped range. For example, -70 gives round(100 × 38 /
            // 76) = 50.
            return (int)Math.Round(100 * ((valuedB + 108) / 76.0));
        }

        #region Compare
        public bool Equals(RSSIInfo other)
        {
            return (this == other);
        }

        public override bool Equals(object obj)
        {
            return (obj is RSSIInfo) && (this == (RSSIInfo)obj);
        }

        /// <summary>
        /// Compares the already clamped dB values, so a reading built from -120 equals one built
        /// from -108.
        /// </summary>
        public static bool operator ==(RSSIInfo x, RSSIInfo y)
        {
            return 
                x.CurrentValuedB == y.CurrentValuedB &&
                x.MovingAveragedB == y.MovingAveragedB;
        }

        public static bool operator !=(RSSIInfo x, RSSIInfo y)
        {
            return !(x == y);
        }

        /// <summary>
        /// The anonymous type hashes the same two values that the == operator compares, so equal
        /// readings give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return new { CurrentValuedB, MovingAveragedB }.GetHashCode();
        }

        #endregion
    }
}
