/*
 * Wraps the BLE-level gain record of a hearing instrument in a model with two modes: a P4/P5 mode
 * with bass, treble and a cutoff selector, and a P6-style mode that adds middle, low and high
 * crossover selectors and 9 or 10 gain handles. The constructor fixes the mode and the step
 * increment that every gain setter uses to clamp and convert values before storing them. Clone,
 * ToBLE, Reset and Default rebuild the record through the same constructors. Equality and hashing
 * defer entirely to that record.
 */
using BLE.HI;
using Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

using AlgoPackage = CyveZo.XPlatform.BleIdentifier.AlgoPackage;
using BLE.HI.BaseTypes;

namespace Model
{
    public class GainInfo
    {
        #region Defines

        /// <summary>
        /// Values are cast straight to and from the byte kept in the BLE record, so these numbers
        /// are what gets stored; 0 means off.
        /// </summary>
        public enum CutoffFrequencySelectorType : int
        {
            FreqOff     = 0,
            Freq250Hz   = 1,
            Freq500Hz   = 2,
            Freq750Hz   = 3,
            Freq1000Hz  = 4,
            Freq1500Hz  = 5,
            Freq2000Hz  = 6,
            Freq3000Hz  = 7,
            Freq4000Hz  = 8,
            Freq6000Hz  = 9,
        }

        /// <summary>
        /// Unlike the cutoff enum, counting starts at 250 Hz with 0, and Off takes the next value,
        /// 9.
        /// </summary>
        public enum CrossoverFrequencySelectorType : int
        {
            Freq250Hz   = 0,
            Freq500Hz   = 1,
            Freq750Hz   = 2,
            Freq1000Hz  = 3,
            Freq1500Hz  = 4,
            Freq2000Hz  = 5,
            Freq3000Hz  = 6,
            Freq4000Hz  = 7,
            Freq6000Hz  = 8,
            Off,
        }

        public const CutoffFrequencySelectorType CutoffFrequencySelectorDefaultValue = CutoffFrequencySelectorType.Freq1500Hz;
        public const CrossoverFrequencySelectorType CrossoverLowFrequencySelectorDefaultValue = CrossoverFrequencySelectorType.Freq1000Hz;
        public const CrossoverFrequencySelectorType CrossoverHighFrequencySelectorDefaultValue = CrossoverFrequencySelectorType.Freq3000Hz;

        public const int GainBandMinValue               = -24;
        public const int GainBandMaxValue               = 24;
        public const int GainBandDefaultValue           = 0;

        /// <summary>
        /// Step between stored gain values: 1 in P4/P5 mode, 4 in P6 mode; the conversion method
        /// compares against the P6 value to decide whether to rescale.
        /// </summary>
        private const byte GainBandValueIncrementP4P5   = 1;
        private const byte GainBandValueIncrementP6     = 4;

        #endregion

        #region Private members

        /// <summary>
        /// The only state besides the increment; every property reads and writes through it and
        /// equality compares it.
        /// </summary>
        private GainInfoBLE             gainInfoBLE;

        #endregion

        #region Properties

        /// <summary>
        /// Set once by a constructor and never by Reset, so the mode chosen at construction stays
        /// for the object's lifetime.
        /// </summary>
        public byte GainBandValueIncrement { get; }

        public int Bass
        {
            get
            {
                return gainInfoBLE.Bass;
            }
            set
            {
                // Stores the converted value, so reading Bass back returns the clamped and, in P6
                // mode, rescaled value rather than the one assigned; with increment 1, setting 30
                // reads back as 24.
                gainInfoBLE.Bass = ConvertGainBandValueToValidIncrement(value);
            }
        }

        public bool MiddleSupported
        {
            get
            {
                return gainInfoBLE.MiddleSupported;
            }
        }

        public int Middle
        {
            get
            {
                return gainInfoBLE.Middle;
            }
            set
            {
                gainInfoBLE.Middle = ConvertGainBandValueToValidIncrement(value);
            }
        }

        public int Treble
        {
            get
            {
                return gainInfoBLE.Treble;
            }
            set
            {
                gainInfoBLE.Treble = ConvertGainBandValueToValidIncrement(value);
            }
        }

        public bool CutoffFrequencySelectorSupported
        {
            get
            {
                return gainInfoBLE.CutoffFrequencySelectorSupported;
            }
        }

        public CutoffFrequencySelectorType CutoffFrequencySelector
        {
            get
            {
                // Plain casts with no range check; a byte outside the enum reads as an unnamed
                // enum value.
                return (CutoffFrequencySelectorType)gainInfoBLE.CutoffFrequencySelector;
            }
            set
            {
                gainInfoBLE.CutoffFrequencySelector = (byte)value;
            }
        }

        public bool CrossoverFrequencySelectorsSupported
        {
            get
            {
                return gainInfoBLE.CrossoverFrequencySelectorsSupported;
            }
        }

        public CrossoverFrequencySelectorType CrossoverFrequencyLowSelector
        {
            get
            {
                return (CrossoverFrequencySelectorType)gainInfoBLE.CrossoverFrequencyLowSelector;
            }
            set
            {
                gainInfoBLE.CrossoverFrequencyLowSelector = (byte)value;
            }
        }

        public CrossoverFrequencySelectorType CrossoverFrequencyHighSelector
        {
            get
            {
                return (CrossoverFrequencySelectorType)gainInfoBLE.CrossoverFrequencyHighSelector;
            }
            set
            {
                gainInfoBLE.CrossoverFrequencyHighSelector = (byte)value;
            }
        }

        public bool GainHandlesSupported
        {
            get
            {
                return gainInfoBLE.GainHandlesSupported;
            }
        }

        /// <summary>
        /// Null when the record has no gain handles; otherwise a fresh list, so editing it does not
        /// change this object; SetGainHandle writes to the record.
        /// </summary>
        public List<GainHandle> GainHandles
        {
            get
            {
                if (!GainHandlesSupported)
                    return null;

                List<GainHandle> gainHandlesList = new List<GainHandle>();
                for (int i = 0; i < gainInfoBLE.GainHandles.Length; ++i)
                {
                    gainHandlesList.Add(gainInfoBLE.GainHandles[i]);
                }
                return gainHandlesList;
            }
        }

        public int MinValue
        {
            get
            {
                return GainBandMinValue;
            }
        }

        public int MaxValue
        {
            get
            {
                return GainBandMaxValue;
            }
        }

        /// <summary>
        /// Mirrors GainBandValueIncrement: 1 for P4/P5, 4 otherwise.
        /// </summary>
        public int StepSize
        {
            get
            {
                if (IsP4P5)
                    return 1;
                return 4;
            }
        }

        public bool IsP4P5
        {
            get
            {
                return gainInfoBLE.IsP4P5;
            }
        }

        public bool IsP6
        {
            get
            {
                return gainInfoBLE.IsP6;
            }
        }

        public bool IsD1
        {
            get
            {
                return gainInfoBLE.IsD1;
            }
        }

        public bool IsOTC
        {
            get
            {
                return gainInfoBLE.IsOTC;
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Defaults to the P6-style mode with nine default handles, zero gains, 1000 Hz low and
        /// 3000 Hz high crossover, not OTC.
        /// </summary>
        public GainInfo() : this(0, 0, 0, CrossoverFrequencySelectorType.Freq1000Hz, CrossoverFrequencySelectorType.Freq3000Hz, false, (byte)9)
        { }

        /// <summary>
        /// P4/P5 mode. The increment is set before the gains because each setter reads it to decide
        /// whether to rescale.
        /// </summary>
        public GainInfo(int bass, int treble, CutoffFrequencySelectorType cutoffFrequencySelector)
        {
            gainInfoBLE             = GainInfoBLE.Default(false, false, 0);
            GainBandValueIncrement  = GainBandValueIncrementP4P5;

            Bass                    = bass;
            Treble                  = treble;
            CutoffFrequencySelector = cutoffFrequencySelector;
        }

        public GainInfo(int bass, int middle, int treble, CrossoverFrequencySelectorType crossoverFrequencyLowSelector, CrossoverFrequencySelectorType crossoverFrequencyHighSelector, bool isOTC, byte nbOfGainHandles)
            : this(bass, middle, treble, crossoverFrequencyLowSelector, crossoverFrequencyHighSelector, isOTC, GainHandle.DefaultGainHandles(nbOfGainHandles))
        { }

        public GainInfo(int bass, int middle, int treble, CrossoverFrequencySelectorType crossoverFrequencyLowSelector, CrossoverFrequencySelectorType crossoverFrequencyHighSelector, bool isOTC, IEnumerable<GainHandle> gainHandles)
        {
            // A null sequence counts as zero handles and so fails the check below.
            byte nbOfGainHandles = (byte)(gainHandles != null ? gainHandles.Count() : 0);

            if (nbOfGainHandles != 9 && nbOfGainHandles != 10)
                throw new ArgumentException(string.Format("Number of gain handles must be either {0} or {1}", 9, 10), "gainHandles");


            // The record is created with the handle count and OTC flag first, and the increment is
            // set to 4 before any gain setter runs.
            gainInfoBLE = GainInfoBLE.Default(true, isOTC, nbOfGainHandles);
            GainBandValueIncrement = GainBandValueIncrementP6;
            Bass = bass;
            Middle = middle;
            Treble = treble;
            CrossoverFrequencyLowSelector = crossoverFrequencyLowSelector;
            CrossoverFrequencyHighSelector = crossoverFrequencyHighSelector;

            // Each handle is rebuilt from its soft and loud offsets and written by position into
            // the record's handle array.
            foreach (var item in gainHandles.Select((gh, i) => new { index = i, value = new GainHandle(gh.SoftOffset, gh.LoudOffset) }))
            {
                gainInfoBLE.GainHandles[item.index] = item.value;
            }
        }

        /// <summary>
        /// The model view of gains as the device reports them, kept as they are.
        /// </summary>
        internal GainInfo(GainInfoBLE gainInfoBLE)
        {
            this.gainInfoBLE = gainInfoBLE;
            // Stored values are taken as they are, without clamping; only the increment is
            // inferred from the record's P4/P5 flag.
            GainBandValueIncrement = gainInfoBLE.IsP4P5 ? GainBandValueIncrementP4P5 : GainBandValueIncrementP6;
        }

        /// <summary>
        /// A copy of the gains in the form the device takes.
        /// </summary>
        internal GainInfoBLE ToBLE()
        {
            // Goes through Clone, so the returned record comes from a new GainInfo built by the
            // constructors and passed through the setters again.
            return Clone().gainInfoBLE;
        }

        public static GainInfo Default(HearingInstrumentInfo info)
        {
            // OTC takes precedence over platform: 10 default handles with the OTC flag set.
            if (info.IsOTC)
            {
                var gainHandles = GainHandle.DefaultGainHandles(10);
                return new GainInfo(0, 0, 0, CrossoverFrequencySelectorType.Freq1000Hz, CrossoverFrequencySelectorType.Freq3000Hz, true, gainHandles);
            }

            // Palpatine platform, P6 or at-least-Dooku devices get the P6-style mode, with 10
            // handles only for at-least-Dooku, so a Palpatine or P6 device gets 9; anything else
            // gets P4/P5 mode with a 1500 Hz cutoff.
            if (info.ProductInfo.Platform == AlgoPackage.CSR_Palpatine.ToProductInformationPlatform() || info.IsP6 || info.IsAtLeastDooku)
            {
                var gainHandles = GainHandle.DefaultGainHandles(info.IsAtLeastDooku ? (byte)10 : (byte)9);
                return new GainInfo(0, 0, 0, CrossoverFrequencySelectorType.Freq1000Hz, CrossoverFrequencySelectorType.Freq3000Hz, false, gainHandles);
            }
            else
                return new GainInfo(0, 0, CutoffFrequencySelectorType.Freq1500Hz);
        }

        /// <summary>
        /// Replaces the record with a default of the same mode: P4/P5, P6 with 9 handles and no
        /// OTC, or otherwise 10 handles keeping the current OTC flag; the increment is unchanged.
        /// </summary>
        public void Reset()
        {
            if (gainInfoBLE.IsP4P5)
            {
                gainInfoBLE = GainInfoBLE.Default(false, false, 0);
            }
            else if(gainInfoBLE.IsP6)
            {
                gainInfoBLE = GainInfoBLE.Default(true, false, 9);
            }
            else
            {
                gainInfoBLE = GainInfoBLE.Default(true, IsOTC, 10);
            }
        }

        /// <summary>
        /// Rebuilds through the constructors from the current property values, so gains go through
        /// the setters again and handles are copied by their offsets.
        /// </summary>
        public GainInfo Clone()
        {
            if (gainInfoBLE.IsP4P5)
            {
                return new GainInfo(Bass, Treble, CutoffFrequencySelector);
            }
            else
            {
                return new GainInfo(Bass, Middle, Treble, CrossoverFrequencyLowSelector, CrossoverFrequencyHighSelector, IsOTC, GainHandles);
            }
        }

        /// <summary>
        /// Clamps to [-24, 24], then in P6 mode maps through GainDataUtility and multiplies by 4,
        /// giving a multiple of 4; with increment 1 the clamped value is kept, so -30 becomes -24.
        /// </summary>
        public sbyte ConvertGainBandValueToValidIncrement(int gainBandValue)
        {
            gainBandValue = gainBandValue.Clamp(GainBandMinValue, GainBandMaxValue);
            if (GainBandValueIncrement == GainBandValueIncrementP6)
            {
                gainBandValue = GainDataUtility.ConvertValueFromP4P5RangeToP6D1Range(gainBandValue) * GainBandValueIncrement;
            }
            return (sbyte)gainBandValue;
        }

        public float ConvertGainBandValueTodB(int gainBandValue)
        {
            // Divides the converted value by 4 in either mode; with increment 1, 8 gives 2.0 dB.
            return ConvertGainBandValueToValidIncrement(gainBandValue) / (float)GainBandValueIncrementP6;
        }

        public int ConvertGainIndBToGainBandValue(float gainValueIndB)
        {
            // Multiplies by 4 and rounds with Convert.ToInt32, which sends halves to the even
            // integer, before the same clamp and conversion; with increment 1, 1.125 dB gives 4.5,
            // rounded to 4.
            return ConvertGainBandValueToValidIncrement(Convert.ToInt32(gainValueIndB * GainBandValueIncrementP6));
        }

        public void SetGainHandle(int index, GainHandle gainHandle)
        {
            // An index outside the current handle list is ignored without an error.
            if (index >= 0 && index < GainHandles.Count)
            {
                gainInfoBLE.GainHandles[index] = gainHandle;
            }
        }

        private string FormatdB(int gainBandValue)
        {
            // F2 with any comma turned into a dot, so the output uses a dot even under cultures
            // with a decimal comma.
            return ConvertGainBandValueTodB(gainBandValue).ToString("F2").Replace(',', '.');
        }

        public override string ToString()
        {
            if (gainInfoBLE.IsP4P5)
            {
                return string.Format("(Bass={0} ({1} dB), Treble={2} ({3} dB), CutoffFrequencySelector={4})",
                    Bass, FormatdB(Bass),
                    Treble, FormatdB(Treble),
                    CutoffFrequencySelector);
            }
            else
            {
                var resultString = new System.Text.StringBuilder();
                resultString.Append(string.Format("(Bass={0} ({1} dB), Middle={2} ({3} dB), Treble={4} ({5} dB), CrossoverFrequencyLowSelector={6}, CrossoverFrequencyHighSelector={7}",
                                                    Bass, FormatdB(Bass),
                                                    Middle, FormatdB(Middle),
                                                    Treble, FormatdB(Treble),
                                                    CrossoverFrequencyLowSelector, CrossoverFrequencyHighSelector));
                // Handle offsets are printed both raw and with two decimals, without the dB
                // conversion applied to the bands.
                for (int i = 0; i < gainInfoBLE.GainHandles.Length; ++i)
                {
                    GainHandle gainHandle = gainInfoBLE.GainHandles[i];
                    resultString.Append(string.Format(", Handle{0}=(Soft:{1}, Loud:{2}) ({3}, {4} dB)",
                                                            i, gainHandle.SoftOffset, gainHandle.LoudOffset,                                            
                                                            gainHandle.SoftOffset.ToString("F2").Replace(',','.'),
                                                            gainHandle.LoudOffset.ToString("F2").Replace(',', '.')));
                }
                resultString.Append(")");
                return resultString.ToString();
            }
        }

        public byte[] GainData()
        {
            // Serialization is delegated to GainDataUtility, working from the live record rather
            // than through ToBLE.
            return GainDataUtility.CreateGainDataFromGainInfo(gainInfoBLE);
        }

        public bool Equals(GainInfo other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The result depends on GainInfoBLE's own equality operator; the increment is not
            // compared.
            return gainInfoBLE == other.gainInfoBLE;
        }

        public override bool Equals(object obj)
        {
            var other = obj as GainInfo;
            return (other == null) ? false : Equals(other);
        }

        public static bool operator ==(GainInfo lhs, GainInfo rhs)
        {
            // Casting to object keeps these null checks from calling this operator again;
            // Object.Equals then is true only when both are null.
            if ((object)lhs == null || (object)rhs == null)
                return Object.Equals(lhs, rhs);

            return lhs.Equals(rhs);
        }

        public static bool operator !=(GainInfo lhs, GainInfo rhs)
        {
            if ((object)lhs == null || (object)rhs == null)
                return !Object.Equals(lhs, rhs);

            return !lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            // Hash comes from the record alone, in line with Equals.
            return gainInfoBLE.GetHashCode();
        }

        #endregion

    }
}
