/*
 * Models tone settings as a wrapper around a GainInfoBLE record, which holds every stored value
 * and is what equality, hashing and GainData() use. Two layouts exist: a bass/treble/cutoff layout
 * with band step 1, and a middle-supported layout with crossover selectors, 9 or 10 gain handles
 * and band step 4. Each constructor creates the record for its layout and fixes
 * GainBandValueIncrement before setting any band, because the band setters pass values through
 * ConvertGainBandValueToValidIncrement, which reads that step. Getters return stored values as
 * they are, so reading a band and writing it back runs it through the conversion again.
 */
namespace CyveZo.App.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CyveZo.App.Common.Extensions;
    using CyveZo.App.HI.BaseTypes;

    public class GainInfo
    {
        /// <summary>
        /// Backing record for every value; constructors and Reset() replace it as a whole, and
        /// Equals compares it.
        /// </summary>
        private GainInfoBLE gainInfoBLE;

        /// <summary>
        /// Byte codes differ from the crossover enum because 0 means off here, so 1000 Hz is 4 here
        /// but 3 in CrossoverFrequencySelectorType.
        /// </summary>
        public enum CutoffFrequencySelectorType
        {
            FreqOff = 0,
            Freq250Hz = 1,
            Freq500Hz = 2,
            Freq750Hz = 3,
            Freq1000Hz = 4,
            Freq1500Hz = 5,
            Freq2000Hz = 6,
            Freq3000Hz = 7,
            Freq4000Hz = 8,
            Freq6000Hz = 9
        }

        /// <summary>
        /// There is no off value, and codes start at 0 for 250 Hz. The getters cast the stored byte
        /// straight to this enum, so a byte outside 0 to 8 yields an unnamed value.
        /// </summary>
        public enum CrossoverFrequencySelectorType
        {
            Freq250Hz = 0,
            Freq500Hz = 1,
            Freq750Hz = 2,
            Freq1000Hz = 3,
            Freq1500Hz = 4,
            Freq2000Hz = 5,
            Freq3000Hz = 6,
            Freq4000Hz = 7,
            Freq6000Hz = 8
        }

        public const CutoffFrequencySelectorType CutoffFrequencySelectorDefaultValue = CutoffFrequencySelectorType.Freq1500Hz;
        public const CrossoverFrequencySelectorType CrossoverLowFrequencySelectorDefaultValue = CrossoverFrequencySelectorType.Freq1000Hz;
        public const CrossoverFrequencySelectorType CrossoverHighFrequencySelectorDefaultValue = CrossoverFrequencySelectorType.Freq3000Hz;

        /// <summary>
        /// Band inputs are clamped to this -24..24 range before any step conversion.
        /// </summary>
        public const int GainBandMinValue = -24;
        public const int GainBandMaxValue = 24;
        public const int GainBandDefaultValue = 0;

        private const byte GainBandValueIncrementP4P5 = 1;
        private const byte GainBandValueIncrementP6 = 4;
        /// <summary>
        /// Set once by the constructor, 1 for the bass/treble/cutoff layout and 4 for the
        /// middle-supported one; Reset() leaves it unchanged.
        /// </summary>
        public byte GainBandValueIncrement { get; }

        public int Bass
        {
            get => gainInfoBLE.Bass;
            // The stored value is the converted one; for example, 30 in the step-1 layout is
            // stored as 24.
            set => gainInfoBLE.Bass = ConvertGainBandValueToValidIncrement(value);
        }

        public bool MiddleSupported => gainInfoBLE.MiddleSupported;

        public int Middle
        {
            get => gainInfoBLE.Middle;
            set => gainInfoBLE.Middle = ConvertGainBandValueToValidIncrement(value);
        }

        public int Treble
        {
            get => gainInfoBLE.Treble;
            set => gainInfoBLE.Treble = ConvertGainBandValueToValidIncrement(value);
        }

        public bool CutoffFrequencySelectorSupported => gainInfoBLE.CutoffFrequencySelectorSupported;

        public CutoffFrequencySelectorType CutoffFrequencySelector
        {
            get => (CutoffFrequencySelectorType)gainInfoBLE.CutoffFrequencySelector;
            set => gainInfoBLE.CutoffFrequencySelector = (byte)value;
        }

        public bool CrossoverFrequencySelectorsSupported => gainInfoBLE.CrossoverFrequencySelectorsSupported;

        public CrossoverFrequencySelectorType CrossoverFrequencyLowSelector
        {
            get => (CrossoverFrequencySelectorType)gainInfoBLE.CrossoverFrequencyLowSelector;
            set => gainInfoBLE.CrossoverFrequencyLowSelector = (byte)value;
        }

        public CrossoverFrequencySelectorType CrossoverFrequencyHighSelector
        {
            get => (CrossoverFrequencySelectorType)gainInfoBLE.CrossoverFrequencyHighSelector;
            set => gainInfoBLE.CrossoverFrequencyHighSelector = (byte)value;
        }

        public bool GainHandlesSupported => gainInfoBLE.GainHandlesSupported;

        /// <summary>
        /// Returns null rather than an empty list when the record lacks gain-handle support.
        /// Otherwise it builds a new list on each call, so adding or removing items leaves the
        /// stored array alone; SetGainHandle changes a stored handle.
        /// </summary>
        public List<GainHandle> GainHandles
        {
            get
            {
                if (!GainHandlesSupported)
                {
                    return null;
                }

                var gainHandles = new List<GainHandle>();
                for (int i = 0; i < gainInfoBLE.GainHandles.Length; i++)
                {
                    gainHandles.Add(gainInfoBLE.GainHandles[i]);
                }
                return gainHandles;
            }
        }

        public int MinValue => GainBandMinValue;
        public int MaxValue => GainBandMaxValue;
        /// <summary>
        /// Derived from the record's IsP4P5 flag, whereas GainBandValueIncrement comes from the
        /// constructor that was used.
        /// </summary>
        public int StepSize => IsP4P5 ? GainBandValueIncrementP4P5 : GainBandValueIncrementP6;
        public bool IsP4P5 => gainInfoBLE.IsP4P5;
        public bool IsP6 => gainInfoBLE.IsP6;
        public bool IsDooku => gainInfoBLE.IsDooku;
        public bool IsOTC => gainInfoBLE.IsOTC;

        /// <summary>
        /// Builds the middle-supported layout with 9 default gain handles, all bands at 0 and
        /// crossovers at 1000/3000 Hz, not the bass/treble/cutoff layout.
        /// </summary>
        public GainInfo()
            : this(bass: GainBandDefaultValue,
                   middle: GainBandDefaultValue,
                   treble: GainBandDefaultValue,
                   crossoverFrequencyLowSelector: CrossoverLowFrequencySelectorDefaultValue,
                   crossoverFrequencyHighSelector: CrossoverHighFrequencySelectorDefaultValue,
                   isOTC: false,
                   nbOfGainHandles: 9)
        {
        }

        /// <summary>
        /// Bass/treble/cutoff layout with no middle band, no gain handles and step 1, so bands are
        /// only clamped.
        /// </summary>
        public GainInfo(int bass, int treble, CutoffFrequencySelectorType cutoffFrequencySelector)
        {
            gainInfoBLE = GainInfoBLE.Default(isMiddleSupported: false, isOTCGaininfoOnly: false, nbOfGainHandles: 0);
            // The record and the step must exist before the bands are set, since the setters write
            // into gainInfoBLE and read the step.
            GainBandValueIncrement = GainBandValueIncrementP4P5;
            Bass = bass;
            Treble = treble;
            CutoffFrequencySelector = cutoffFrequencySelector;
        }

        /// <summary>
        /// Creates nbOfGainHandles default handles and delegates; any count other than 9 or 10
        /// throws ArgumentException from the delegated constructor.
        /// </summary>
        public GainInfo(
            int bass,
            int middle,
            int treble,
            CrossoverFrequencySelectorType crossoverFrequencyLowSelector,
            CrossoverFrequencySelectorType crossoverFrequencyHighSelector,
            bool isOTC,
            byte nbOfGainHandles)
            : this(
                 bass,
                 middle,
                 treble,
                 crossoverFrequencyLowSelector,
                 crossoverFrequencyHighSelector,
                 isOTC,
                 GainHandle.DefaultGainHandles(nbOfGainHandles))
        {
        }

        public GainInfo(
            int bass,
            int middle,
            int treble,
            CrossoverFrequencySelectorType crossoverFrequencyLowSelector,
            CrossoverFrequencySelectorType crossoverFrequencyHighSelector,
            bool isOTC,
            IEnumerable<GainHandle> gainHandles)
        {
            // A null sequence counts as 0 handles and so fails the 9-or-10 check below.
            byte nbOfGainHandles = (byte)(gainHandles?.Count() ?? 0);
            if (nbOfGainHandles != 9 && nbOfGainHandles != 10)
            {
                throw new ArgumentException($"Number of gain handles must be either {(byte)9} or {(byte)10}", nameof(gainHandles));
            }

            // Creating the record with the handle count gives the array that the loop below fills
            // by index; the step is set before the bands so the setters apply the step-4
            // conversion.
            gainInfoBLE = GainInfoBLE.Default(isMiddleSupported: true, isOTCGaininfoOnly: isOTC, nbOfGainHandles: nbOfGainHandles);
            GainBandValueIncrement = GainBandValueIncrementP6;
            Bass = bass;
            Middle = middle;
            Treble = treble;
            CrossoverFrequencyLowSelector = crossoverFrequencyLowSelector;
            CrossoverFrequencyHighSelector = crossoverFrequencyHighSelector;
            // Each handle is copied into a new GainHandle built from its soft and loud offsets, at
            // the index it had in the input.
            foreach (var gh in gainHandles.Select((gh, i) => new { index = i, value = new GainHandle(gh.SoftOffset, gh.LoudOffset) }))
            {
                gainInfoBLE.GainHandles[gh.index] = gh.value;
            }
        }

        /// <summary>
        /// Chooses the layout from the device info. OTC is tested first, so an OTC device gets 10
        /// handles and the OTC flag even when it would also match the next branch.
        /// </summary>
        public static GainInfo Default(HearingInstrumentInfo info)
        {
            if (info.IsOTC)
            {
                GainHandle[] gainHandles = GainHandle.DefaultGainHandles(nbOfGainHandles: 10);
                var newGainInfo = new GainInfo(bass: GainBandDefaultValue,
                                            middle: GainBandDefaultValue,
                                            treble: GainBandDefaultValue,
                                            crossoverFrequencyLowSelector: CrossoverLowFrequencySelectorDefaultValue,
                                            crossoverFrequencyHighSelector: CrossoverHighFrequencySelectorDefaultValue,
                                            isOTC: true,
                                            gainHandles: gainHandles);

                return newGainInfo;
            }
            else if (info.ProductInfo.Platform == ProductInformationPlatform.Palpatine6 || info.IsP6 || info.IsAtLeastDooku)
            {
                // The Palpatine6 platform, P6 devices and Dooku-or-later devices get the
                // middle-supported layout, with 10 handles for Dooku-or-later and 9 for the rest.
                GainHandle[] gainHandles = GainHandle.DefaultGainHandles(nbOfGainHandles: info.IsAtLeastDooku ? (byte)10 : (byte)9);
                var newGainInfo = new GainInfo(bass: GainBandDefaultValue,
                                            middle: GainBandDefaultValue,
                                            treble: GainBandDefaultValue,
                                            crossoverFrequencyLowSelector: CrossoverLowFrequencySelectorDefaultValue,
                                            crossoverFrequencyHighSelector: CrossoverHighFrequencySelectorDefaultValue,
                                            isOTC: false,
                                            gainHandles: gainHandles);
                return newGainInfo;
            }
            else
            {
                // Any other device gets the bass/treble/cutoff layout with the cutoff at 1500 Hz.
                return new GainInfo(bass: GainBandDefaultValue, treble: GainBandDefaultValue, cutoffFrequencySelector: CutoffFrequencySelectorDefaultValue);
            }
        }

        /// <summary>
        /// Replaces the record with fresh defaults for the current layout and keeps
        /// GainBandValueIncrement; band values then come from GainInfoBLE.Default, not through the
        /// setters.
        /// </summary>
        public void Reset()
        {
            if (gainInfoBLE.IsP4P5)
            {
                gainInfoBLE = GainInfoBLE.Default(isMiddleSupported: false, isOTCGaininfoOnly: false, nbOfGainHandles: 0);
            }
            else if (gainInfoBLE.IsP6)
            {
                gainInfoBLE = GainInfoBLE.Default(isMiddleSupported: true, isOTCGaininfoOnly: false, nbOfGainHandles: 9);
            }
            else
            {
                // IsOTC is read from the old record before the assignment replaces it, so the OTC
                // flag survives a reset.
                gainInfoBLE = GainInfoBLE.Default(isMiddleSupported: true, isOTCGaininfoOnly: IsOTC, nbOfGainHandles: 10);
            }
        }

        /// <summary>
        /// Band values are copied as stored, so the copy holds the same data as the original.
        /// </summary>
        public GainInfo Clone()
        {
            // The step-1 setters only clamp, so values that were set through them pass through the
            // constructor unchanged.
            if (gainInfoBLE.IsP4P5)
            {
                return new GainInfo(bass: Bass,
                                    treble: Treble,
                                    cutoffFrequencySelector: CutoffFrequencySelector);
            }
            else
            {
                // GainHandles hands over a fresh list; the constructor checks that it holds 9 or
                // 10 items and copies each handle.
                var clone = new GainInfo(bass: Bass,
                                    middle: Middle,
                                    treble: Treble,
                                    crossoverFrequencyLowSelector: CrossoverFrequencyLowSelector,
                                    crossoverFrequencyHighSelector: CrossoverFrequencyHighSelector,
                                    isOTC: IsOTC,
                                    gainHandles: GainHandles);
                // The constructor sent the stored bands through the step-4 conversion again, so
                // writing the record values back directly gives the clone the same stored bands.
                clone.gainInfoBLE.Bass = gainInfoBLE.Bass;
                clone.gainInfoBLE.Middle = gainInfoBLE.Middle;
                clone.gainInfoBLE.Treble = gainInfoBLE.Treble;
                return clone;
            }
        }

        /// <summary>
        /// Clamps to -24..24. In the step-4 layout it then maps the value through
        /// GainDataUtility.ConvertValueFromP4P5RangeToP6DookuRange and multiplies by 4, and it
        /// casts the result to sbyte for the record.
        /// </summary>
        public sbyte ConvertGainBandValueToValidIncrement(int gainBandValue)
        {
            gainBandValue = gainBandValue.Clamp(GainBandMinValue, GainBandMaxValue);

            if (GainBandValueIncrement == GainBandValueIncrementP6)
            {
                gainBandValue = GainDataUtility.ConvertValueFromP4P5RangeToP6DookuRange(gainBandValue) * GainBandValueIncrement;
            }

            return (sbyte)gainBandValue;
        }

        /// <summary>
        /// Divides the converted value by 4 in both layouts; for example, 8 in the step-1 layout
        /// gives 2.0 dB.
        /// </summary>
        public float ConvertGainBandValueTodB(int gainBandValue)
        {
            return ConvertGainBandValueToValidIncrement(gainBandValue) / (float)GainBandValueIncrementP6;
        }

        /// <summary>
        /// Multiplies dB by 4 and rounds with Convert.ToInt32, which sends ties to the even
        /// integer, then converts the result. In the step-1 layout, 1.5 dB gives 6 and 1.625 dB
        /// gives 6.5, which rounds to 6.
        /// </summary>
        public int ConvertGainIndBToGainBandValue(float gainValueIndB)
        {
            return ConvertGainBandValueToValidIncrement(Convert.ToInt32(gainValueIndB * 4));
        }

        /// <summary>
        /// Indexes outside the current handle list are ignored without error.
        /// </summary>
        public void SetGainHandle(int index, GainHandle gainHandle)
        {
            if (index >= 0 && index < GainHandles.Count)
            {
                gainInfoBLE.GainHandles[index] = gainHandle;
            }
        }

        private string FormatdB(int gainBandValue)
        {
            return ConvertGainBandValueTodB(gainBandValue).ToString("F2").Replace(',', '.'); // force floating dot regardless of culture
        }

        public override string ToString()
        {
            if (gainInfoBLE.IsP4P5)
            {
                return $"(Bass={Bass} ({FormatdB(Bass)} dB), Treble={Treble} ({FormatdB(Treble)} dB), CutoffFrequencySelector={CutoffFrequencySelector})";
            }
            else
            {
                var s = new System.Text.StringBuilder();
                s.Append($"(Bass={Bass} ({FormatdB(Bass)} dB), Middle={Middle} ({FormatdB(Middle)} dB), Treble={Treble} ({FormatdB(Treble)} dB), CrossoverFrequencyLowSelector={CrossoverFrequencyLowSelector}, CrossoverFrequencyHighSelector={CrossoverFrequencyHighSelector}");
                // Each handle is listed with its raw offsets and then with two decimals and a dot
                // separator.
                for (int i = 0; i < gainInfoBLE.GainHandles.Length; i++)
                {
                    GainHandle gainHandle = gainInfoBLE.GainHandles[i];
                    s.Append($", Handle{i}=(Soft:{gainHandle.SoftOffset}, Loud:{gainHandle.LoudOffset}) ({gainHandle.SoftOffset.ToString("F2").Replace(',', '.')}, {gainHandle.LoudOffset.ToString("F2").Replace(',', '.')} dB)");
                }

                s.Append(")");

                return s.ToString();
            }
        }

        /// <summary>
        /// Produces the byte form of the stored record through GainDataUtility.
        /// </summary>
        public byte[] GainData()
        {
            return GainDataUtility.CreateGainDataFromGainInfo(gainInfoBLE);
        }

        public bool Equals(GainInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two instances are equal when their records compare equal with ==;
            // GainBandValueIncrement takes no part.
            return gainInfoBLE == other.gainInfoBLE;
        }

        public override bool Equals(object obj)
        {
            GainInfo other = obj as GainInfo;
            return other != null && Equals(other);
        }

        public static bool operator ==(GainInfo lhs, GainInfo rhs)
        {
            // if either lhs or rhs are null, compare using Object.Equals()
            if ((lhs is null) || (rhs is null))
            {
                return Equals(lhs, rhs);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(GainInfo lhs, GainInfo rhs)
        {
            // if either lhs or rhs are null, compare using Object.Equals()
            if ((lhs is null) || (rhs is null))
            {
                return !Equals(lhs, rhs);
            }

            return !lhs.Equals(rhs);
        }

        /// <summary>
        /// Hashes the same record that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return gainInfoBLE.GetHashCode();
        }
    }
}
