/*
 * Holds a current and a moving-average signal strength in dB, clamps every write to -108..-32, and
 * derives a 0 to 100 percentage from each value. Equality and hashing use only the two dB values.
 */
namespace CyveZo.App.Model
{
    using System;

    public struct RSSIInfo
    {
        private const int DefaultMinValuedB = -108;
        private const int DefaultMaxValuedB = -32;

        private int currentValuedB;
        public int CurrentValuedB
        {
            get => currentValuedB;
            set => currentValuedB = ConvertdBValueToValidRange(value);
        }

        public int CurrentValuePercent => ConvertRSSIdBToPercent(CurrentValuedB);

        private int movingAveragedB;
        public int MovingAveragedB
        {
            get => movingAveragedB;
            set => movingAveragedB = ConvertdBValueToValidRange(value);
        }

        public int MovingAveragePercent => ConvertRSSIdBToPercent(MovingAveragedB);

        /// <summary>
        /// Clamps both inputs the same way the setters do, so -120 becomes -108 and -20 becomes
        /// -32.
        /// </summary>
        public RSSIInfo(int currentValuedB, int movingAveragedB)
        {
            this.currentValuedB = ConvertdBValueToValidRange(currentValuedB);
            this.movingAveragedB = ConvertdBValueToValidRange(movingAveragedB);
        }

        public static RSSIInfo Default()
        {
            return new RSSIInfo(DefaultMinValuedB, DefaultMinValuedB);
        }

        /// <summary>
        /// No signal is the same as the default, with both values at -108 and 0%.
        /// </summary>
        public static RSSIInfo NoSignal()
        {
            return Default();
        }

        public static RSSIInfo FullSignal()
        {
            return new RSSIInfo(DefaultMaxValuedB, DefaultMaxValuedB);
        }

        public override string ToString()
        {
            return $"(CurrentValuedB={CurrentValuedB}dB, CurrentValuePercent={CurrentValuePercent}%, MovingAveragedB={MovingAveragedB}dB, MovingAveragePercent={MovingAveragePercent}%)";
        }

        private static int ConvertdBValueToValidRange(int dBValue)
        {
            if (dBValue < DefaultMinValuedB)
            {
                return DefaultMinValuedB;
            }
            else if (dBValue > DefaultMaxValuedB)
            {
                return DefaultMaxValuedB;
            }
            else
            {
                return dBValue;
            }
        }

        private static int ConvertRSSIdBToPercent(int valuedB)
        {
            // 0 dB lies outside the clamped range and appears only in a struct created without a
            // constructor, such as default(RSSIInfo); it maps to 0%.
            if (valuedB == 0)
            {
                return 0;
            }

            // Maps linearly over the 76 dB span, so -70 gives round(100 × 38/76) = 50, -108 gives
            // 0 and -32 gives 100.
            return (int)Math.Round(100.0 * ((valuedB - DefaultMinValuedB) / (double)(DefaultMaxValuedB - DefaultMinValuedB)));
        }

        public bool Equals(RSSIInfo other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is RSSIInfo && this == (RSSIInfo)obj;
        }

        /// <summary>
        /// Compares the stored dB values only, since the percentages follow from them.
        /// </summary>
        public static bool operator ==(RSSIInfo x, RSSIInfo y)
        {
            return x.CurrentValuedB == y.CurrentValuedB && x.MovingAveragedB == y.MovingAveragedB;
        }

        public static bool operator !=(RSSIInfo x, RSSIInfo y)
        {
            return !(x == y);
        }

        public override int GetHashCode()
        {
            return (CurrentValuedB, MovingAveragedB).GetHashCode();
        }
    }
}
