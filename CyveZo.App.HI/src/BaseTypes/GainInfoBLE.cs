using System.Linq;

namespace BLE.HI.BaseTypes
{
    /// <summary>
    /// The sound-enhancer gains of one program as the device holds them. The layout follows from
    /// what is supported: bass and treble with a cutoff selector (P4/P5); bass, middle and treble
    /// with crossover selectors and 9 gain handles (P6) or 10 (Dooku); OTC devices take the 10-handle
    /// form in their own encoding.
    /// </summary>
    public class GainInfoBLE
    {
        private GainInfoBLE(bool isMiddleSupported, bool isOTC, byte nbOfGainHandles)
        {
            MiddleSupported = isMiddleSupported;
            IsOTC = isOTC;
            GainHandles = Enumerable.Range(0, nbOfGainHandles).Select(i => new GainHandle(0, 0)).ToArray();
        }

        /// <summary>
        /// Flat gains, crossovers at 1000 Hz and 3000 Hz, cutoff at 1500 Hz, handles at 0.
        /// </summary>
        public static GainInfoBLE Default(bool isMiddleSupported, bool isOTCGaininfoOnly, byte nbOfGainHandles)
        {
            return new GainInfoBLE(isMiddleSupported, isOTCGaininfoOnly, nbOfGainHandles)
            {
                CutoffFrequencySelector = 5,
                CrossoverFrequencyLowSelector = 3,
                CrossoverFrequencyHighSelector = 6,
            };
        }

        public sbyte Bass { get; set; }

        public sbyte Middle { get; set; }

        public sbyte Treble { get; set; }

        public byte CutoffFrequencySelector { get; set; }

        public byte CrossoverFrequencyLowSelector { get; set; }

        public byte CrossoverFrequencyHighSelector { get; set; }

        public GainHandle[] GainHandles { get; }

        public bool MiddleSupported { get; }

        public bool IsOTC { get; }

        public bool GainHandlesSupported => GainHandles.Length > 0;

        public bool IsP4P5 => !MiddleSupported;

        public bool IsP6 => MiddleSupported && GainHandles.Length < 10;

        public bool IsDooku => MiddleSupported && GainHandles.Length >= 10;

        public bool IsD1 => IsDooku;

        /// <summary>
        /// The cutoff selector belongs to the bass/treble layout, the crossover selectors to the
        /// layout with a middle band.
        /// </summary>
        public bool CutoffFrequencySelectorSupported => !MiddleSupported;

        public bool CrossoverFrequencySelectorsSupported => MiddleSupported;

        /// <summary>
        /// Equal when layout, bands, selectors and every handle are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is GainInfoBLE other
                   && MiddleSupported == other.MiddleSupported && IsOTC == other.IsOTC
                   && Bass == other.Bass && Middle == other.Middle && Treble == other.Treble
                   && CutoffFrequencySelector == other.CutoffFrequencySelector
                   && CrossoverFrequencyLowSelector == other.CrossoverFrequencyLowSelector
                   && CrossoverFrequencyHighSelector == other.CrossoverFrequencyHighSelector
                   && GainHandles.SequenceEqual(other.GainHandles);
        }

        public override int GetHashCode()
        {
            return (MiddleSupported, IsOTC, Bass, Middle, Treble, CutoffFrequencySelector, CrossoverFrequencyLowSelector, CrossoverFrequencyHighSelector, GainHandles.Length).GetHashCode();
        }

        public static bool operator ==(GainInfoBLE lhs, GainInfoBLE rhs) => lhs is null ? rhs is null : lhs.Equals(rhs);

        public static bool operator !=(GainInfoBLE lhs, GainInfoBLE rhs) => !(lhs == rhs);

        /// <summary>
        /// The bands on the first line; the handles, when there are any, on the second.
        /// </summary>
        public override string ToString()
        {
            string bands = IsP4P5
                ? $"Bass={Bass} Treble={Treble} Cutoff={CutoffFrequencySelector}"
                : $"Bass={Bass} Middle={Middle} Treble={Treble} Crossover={CrossoverFrequencyLowSelector}/{CrossoverFrequencyHighSelector}";
            return GainHandlesSupported ? bands + "\nHandles=" + string.Join(" ", GainHandles.Select(h => h.ToString())) : bands;
        }
    }
}
