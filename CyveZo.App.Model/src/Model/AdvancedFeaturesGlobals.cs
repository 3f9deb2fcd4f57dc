using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// Feature and feature value names used to look up adjustable sound and tinnitus features; the
    /// values must match the instrument's names exactly.
    /// </summary>
    public static class AdvancedFeaturesGlobals
    {
        public const string FeatureNamePNR = "Pnr.Mode";
        public const string FeatureNameBeamwidthLevel = "Directionality.BeamwidthLevel";
        public const string FeatureNameBandsplitLevel = "Directionality.BandsplitLevel";
        public const string FeatureNameSpeechFocus = "Speech.Focus";
        public const string FeatureNameWindNoiseReduction = "WindNoiseReduction";
        public const string FeatureNameImpulseNoiseReduction = "ImpulseNoiseReductionModeRecipe";
        public const string FeatureNameFocusMode = "AutoSteeringBass5Mode";
        public const string FeatureNameAgciTimeConstant = "AgciTimeConstantMode";
        public const string FeatureNameExpansion = "Expansion";

        /// <summary>
        /// Several value strings such as "Off", "Mild" and "Medium" are shared between features, so
        /// a value name only has meaning together with its feature name.
        /// </summary>
        public const string FeatureValueNamePNRDisable = "Disable";
        public const string FeatureValueNamePNROffPerEnvironment = "Off - PerEnvironment";
        public const string FeatureValueNamePNROff = "Off";
        public const string FeatureValueNamePNRVeryMild = "Very Mild";
        public const string FeatureValueNamePNRMild = "Mild";
        public const string FeatureValueNamePNRModerate = "Moderate";
        public const string FeatureValueNamePNRMedium = "Medium";
        public const string FeatureValueNamePNRStrong = "Strong";
        public const string FeatureValueNamePNRVeryStrong = "Very Strong";
        /// <summary>
        /// PerEnvironment and Off - PerEnvironment are not in the ordered PNR list, so they get no
        /// position on the scale.
        /// </summary>
        public const string FeatureValueNamePNRPerEnvironment = "PerEnvironment";

        /// <summary>
        /// ABWA Dynamic is not in the ordered beamwidth list.
        /// </summary>
        public const string FeatureValueNameBeamwidthLevelDynamic = "ABWA Dynamic";
        public const string FeatureValueNameBeamwidthLevelWide = "ABWA Wide";
        public const string FeatureValueNameBeamwidthLevelMedium = "ABWA Medium";
        public const string FeatureValueNameBeamwidthLevelNarrow = "ABWA Narrow";

        public const string FeatureValueNameBandsplitLevelHigh = "High";
        public const string FeatureValueNameBandsplitLevelMedium = "Medium";
        public const string FeatureValueNameBandsplitLevelMild = "Mild";
        public const string FeatureValueNameBandsplitLevelLow = "Low";

        public const string FeatureValueNameSpeechFocusAutomatic = "SF Automatic";
        public const string FeatureValueNameSpeechFocusWideLow = "SF Wide Low";
        public const string FeatureValueNameSpeechFocusWideMild = "SF Wide Mild";
        public const string FeatureValueNameSpeechFocusMedium = "SF Medium";
        public const string FeatureValueNameSpeechFocusNarrow = "SF Narrow";

        public const string FeatureValueNameWindNoiseReductionOff = "Off";
        public const string FeatureValueNameWindNoiseReductionMild = "Mild";
        public const string FeatureValueNameWindNoiseReductionMedium = "Medium";
        public const string FeatureValueNameWindNoiseReductionStrong = "Strong";

        public const string FeatureValueNameImpulseNoiseReductionOff = "Off";
        public const string FeatureValueNameImpulseNoiseReductionMild = "Mild";
        public const string FeatureValueNameImpulseNoiseReductionModerate = "Moderate";
        public const string FeatureValueNameImpulseNoiseReductionStrong = "Strong";

        public const string FeatureValueNameFocusModeAuto = "Automatic";
        public const string FeatureValueNameFocusModeNarrow = "Narrow";
        public const string FeatureValueNameFocusModeWide = "Wide";

        public const string FeatureValueAgciTimeConstantSlow = "Slow";
        public const string FeatureValueAgciTimeConstantSyllabic = "Syllabic";
        public const string FeatureValueAgciTimeConstantFast = "Fast";
        public const string FeatureValueAgciTimeConstantModerate = "Moderate";

        public const string FeatureValueExpansionOff = "Off";
        public const string FeatureValueExpansionMild = "Mild";
        public const string FeatureValueExpansionMedium = "Medium";
        public const string FeatureValueExpansionModerate = "Moderate";
        public const string FeatureValueExpansionStrong = "Strong";
        public const string FeatureValueExpansionTelecoilMild = "TelecoilMild";
        public const string FeatureValueExpansionTelecoilMedium = "TelecoilMedium";
        public const string FeatureValueExpansionTelecoilModerate = "TelecoilModerate";

        /// <summary>
        /// Tinnitus features have a per-side form (NaturalSound) and a unified form that is the
        /// same for both sides.
        /// </summary>
        public const string FeatureNameLowpassCutoffFrequency = "Tsg.LowpassCutoffFrequency";
        public const string FeatureNameHighpassCutoffFrequency = "Tsg.HighpassCutoffFrequency";
        public const string FeatureNameAmplitudeModulation = "Tsg.AmplitudeModulationAttenuation";
        public const string FeatureNameNatureSounds = "Tsg.NaturalSound";
        public const string FeatureNameNatureSoundsUnified = "Tsg.NaturalSound.Unified";

        public const string FeatureValueNameLowpassCutoffFrequencyOff = "Off";
        public const string FeatureValueNameLowpassCutoffFrequency2000Hz = "2000Hz";
        public const string FeatureValueNameLowpassCutoffFrequency3000Hz = "3000Hz";
        public const string FeatureValueNameLowpassCutoffFrequency4000Hz = "4000Hz";
        public const string FeatureValueNameLowpassCutoffFrequency5000Hz = "5000Hz";
        public const string FeatureValueNameLowpassCutoffFrequency6000Hz = "6000Hz";
        public const string FeatureValueNameLowpassCutoffFrequency8000Hz = "8000Hz";

        public const string FeatureValueNameHighpassCutoffFrequencyOff = "Off";
        public const string FeatureValueNameHighpassCutoffFrequency500Hz = "500Hz";
        public const string FeatureValueNameHighpassCutoffFrequency750Hz = "750Hz";
        public const string FeatureValueNameHighpassCutoffFrequency1000Hz = "1000Hz";
        public const string FeatureValueNameHighpassCutoffFrequency1500Hz = "1500Hz";
        public const string FeatureValueNameHighpassCutoffFrequency2000Hz = "2000Hz";

        public const string FeatureValueNameAmplitudeModulationOff = "Off";
        public const string FeatureValueNameAmplitudeModulationMild = "Mild";
        public const string FeatureValueNameAmplitudeModulationModerate = "Moderate";
        public const string FeatureValueNameAmplitudeModulationStrong = "Strong";

        public const string FeatureValueNameNatureSoundsOff = "Off";
        /// <summary>
        /// Per-side values carry a "-Left" or "-Right" suffix; the unified values below are the
        /// same names without the suffix.
        /// </summary>
        public const string FeatureValueNameNatureSoundsBeachWavesOnRockLeft = "Beach waves on rock-Left";
        public const string FeatureValueNameNatureSoundsBrookLeft = "Brook-Left";
        public const string FeatureValueNameNatureSoundsIdyllicBeachLeft = "Idyllic beach-Left";
        public const string FeatureValueNameNatureSoundsOceanSurfLeft = "Ocean surf-Left";
        public const string FeatureValueNameNatureSoundsOceanWavesLeft = "Ocean waves-Left";
        public const string FeatureValueNameNatureSoundsOceanWavesOnShoreLeft = "Ocean waves on shore-Left";
        public const string FeatureValueNameNatureSoundsBeachWavesOnRockRight = "Beach waves on rock-Right";
        public const string FeatureValueNameNatureSoundsBrookRight = "Brook-Right";
        public const string FeatureValueNameNatureSoundsIdyllicBeachRight = "Idyllic beach-Right";
        public const string FeatureValueNameNatureSoundsOceanSurfRight = "Ocean surf-Right";
        public const string FeatureValueNameNatureSoundsOceanWavesRight = "Ocean waves-Right";
        public const string FeatureValueNameNatureSoundsOceanWavesOnShoreRight = "Ocean waves on shore-Right";

        public const string FeatureValueNameNatureSoundsUnifiedOff = "Off";
        public const string FeatureValueNameNatureSoundsUnifiedBeachWavesOnRock = "Beach waves on rock";
        public const string FeatureValueNameNatureSoundsUnifiedBrook = "Brook";
        public const string FeatureValueNameNatureSoundsUnifiedIdyllicBeach = "Idyllic beach";
        public const string FeatureValueNameNatureSoundsUnifiedOceanSurf = "Ocean surf";
        public const string FeatureValueNameNatureSoundsUnifiedOceanWaves = "Ocean waves";
        public const string FeatureValueNameNatureSoundsUnifiedOceanWavesOnShore = "Ocean waves on shore";

        /// <summary>
        /// Each getter builds a new list on every call, so callers can't change shared state, but
        /// repeated calls allocate.
        /// </summary>
        public static IReadOnlyList<string> FeatureNamesSoundEnhancer
        {
            get
            {
                return new List<string>
                {
                    FeatureNamePNR,
                    FeatureNameBeamwidthLevel,
                    FeatureNameBandsplitLevel,
                    FeatureNameSpeechFocus,
                    FeatureNameWindNoiseReduction,
                    FeatureNameImpulseNoiseReduction
                };
            }
        }

        /// <summary>
        /// Low-level set: the sound enhancer features without Speech.Focus.
        /// </summary>
        public static IReadOnlyList<string> FeatureNamesLowLevelSoundEnhancer
        {
            get
            {
                return new List<string>
                {
                    FeatureNamePNR,
                    FeatureNameBeamwidthLevel,
                    FeatureNameBandsplitLevel,
                    FeatureNameWindNoiseReduction,
                    FeatureNameImpulseNoiseReduction
                };
            }
        }

        /// <summary>
        /// High-level set: Speech.Focus in place of the beamwidth and bandsplit features.
        /// </summary>
        public static IReadOnlyList<string> FeatureNamesHighLevelSoundEnhancer
        {
            get
            {
                return new List<string>
                {
                    FeatureNamePNR,
                    FeatureNameSpeechFocus,
                    FeatureNameWindNoiseReduction,
                    FeatureNameImpulseNoiseReduction
                };
            }
        }

        /// <summary>
        /// List order is the order of the value scale, so code that steps through levels depends on
        /// this order; Disable and the PerEnvironment values are left out.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesPNROrderedList
        {
            get
            {
                return new List<string>
                {
                    FeatureValueNamePNROff,
                    FeatureValueNamePNRVeryMild,
                    FeatureValueNamePNRMild,
                    FeatureValueNamePNRModerate,
                    FeatureValueNamePNRMedium,
                    FeatureValueNamePNRStrong,
                    FeatureValueNamePNRVeryStrong
                };
            }
        }

        public static IReadOnlyList<string> FeatureValueNamesBeamwidthLevelOrderedList
        {
            get
            {
                return new List<string>
                {
                    FeatureValueNameBeamwidthLevelWide,
                    FeatureValueNameBeamwidthLevelMedium,
                    FeatureValueNameBeamwidthLevelNarrow
                };
            }
        }

        public static IReadOnlyList<string> FeatureValueNamesBandsplitLevelOrderedList
        {
            get
            {
                return new List<string>
                {
                    FeatureValueNameBandsplitLevelHigh,
                    FeatureValueNameBandsplitLevelMedium,
                    FeatureValueNameBandsplitLevelMild,
                    FeatureValueNameBandsplitLevelLow
                };
            }
        }

        /// <summary>
        /// These literals must stay equal to the FeatureValueNameSpeechFocus constants above.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesSpeechFocusOrderedList
        {
            get
            {
                return new List<string>
                {
                    "SF Automatic",
                    "SF Wide Low",
                    "SF Wide Mild",
                    "SF Medium",
                    "SF Narrow"
                };
            }
        }

        /// <summary>
        /// Off is not in this list, so Off has no position on the wind noise scale.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesWindNoiseReductionOrderedList
        {
            get
            {
                // These literals must stay equal to the FeatureValueNameWindNoiseReduction
                // constants above.
                return new List<string>
                {
                    "Mild",
                    "Medium",
                    "Strong"
                };
            }
        }

        public static IReadOnlyList<string> FeatureValueNamesImpulseNoiseReductionOrderedList
        {
            get
            {
                // These literals must stay equal to the FeatureValueNameImpulseNoiseReduction
                // constants above.
                return new List<string>
                {
                    "Off",
                    "Mild",
                    "Moderate",
                    "Strong"
                };
            }
        }

        public static IReadOnlyList<string> FeatureValueNamesFocusModeOrderedList
        {
            get
            {
                return new List<string>
                {
                    FeatureValueNameFocusModeAuto,
                    FeatureValueNameFocusModeNarrow,
                    FeatureValueNameFocusModeWide
                };
            }
        }

        public static IReadOnlyList<string> FeatureValueNamesAgciTimeConstantOrderedList
        {
            get
            {
                return new List<string>
                {
                    FeatureValueAgciTimeConstantSlow,
                    FeatureValueAgciTimeConstantSyllabic,
                    FeatureValueAgciTimeConstantFast,
                    FeatureValueAgciTimeConstantModerate
                };
            }
        }

        public static IReadOnlyList<string> FeatureValueNamesExpansionOrderedList
        {
            get
            {
                // The literals must stay equal to the FeatureValueExpansion constants; the
                // Telecoil values come after Strong.
                return new List<string>
                {
                    "Off",
                    "Mild",
                    "Medium",
                    "Moderate",
                    "Strong",
                    FeatureValueExpansionTelecoilMild,
                    FeatureValueExpansionTelecoilMedium,
                    FeatureValueExpansionTelecoilModerate
                };
            }
        }

        public static IReadOnlyList<string> FeatureNamesTinnitusManager
        {
            get
            {
                return new List<string>
                {
                    FeatureNameLowpassCutoffFrequency,
                    FeatureNameHighpassCutoffFrequency,
                    FeatureNameAmplitudeModulation,
                    FeatureNameNatureSounds,
                    FeatureNameNatureSoundsUnified
                };
            }
        }

        /// <summary>
        /// Low-level tinnitus uses the per-side NaturalSound feature, while high-level uses the
        /// unified one.
        /// </summary>
        public static IReadOnlyList<string> FeatureNamesLowLevelTinnitusManager
        {
            get
            {
                return new List<string>
                {
                    FeatureNameLowpassCutoffFrequency,
                    FeatureNameHighpassCutoffFrequency,
                    FeatureNameAmplitudeModulation,
                    FeatureNameNatureSounds
                };
            }
        }

        public static IReadOnlyList<string> FeatureNamesOTC
        {
            get
            {
                return new List<string>
                {
                    FeatureNameAgciTimeConstant,
                    FeatureNameExpansion,
                    FeatureNameFocusMode
                };
            }
        }

        public static IReadOnlyList<string> FeatureNamesHighLevelTinnitusManager
        {
            get
            {
                return new List<string>
                {
                    FeatureNameLowpassCutoffFrequency,
                    FeatureNameHighpassCutoffFrequency,
                    FeatureNameAmplitudeModulation,
                    FeatureNameNatureSoundsUnified
                };
            }
        }

        /// <summary>
        /// All of these features must be present before the noise with sound variation mode is
        /// offered.
        /// </summary>
        public static IReadOnlyList<string> RequiredFeatureNamesForTinnitusManagerNoiseWithSoundVariation
        {
            get
            {
                return new List<string>
                {
                    FeatureNameLowpassCutoffFrequency,
                    FeatureNameHighpassCutoffFrequency,
                    FeatureNameAmplitudeModulation,
                };
            }
        }

        /// <summary>
        /// Natural sound mode requires the unified feature name, not the per-side one.
        /// </summary>
        public static IReadOnlyList<string> RequiredFeatureNamesForTinnitusManagerNatureSounds
        {
            get
            {
                return new List<string>
                {
                    FeatureNameLowpassCutoffFrequency,
                    FeatureNameHighpassCutoffFrequency,
                    FeatureNameNatureSoundsUnified,
                };
            }
        }

        /// <summary>
        /// Off comes last here, after 8000Hz, while the highpass list starts with Off.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesLowpassCutoffFrequencyOrderedList
        {
            get
            {
                return new List<string>
                {
                    FeatureValueNameLowpassCutoffFrequency2000Hz,
                    FeatureValueNameLowpassCutoffFrequency3000Hz,
                    FeatureValueNameLowpassCutoffFrequency4000Hz,
                    FeatureValueNameLowpassCutoffFrequency5000Hz,
                    FeatureValueNameLowpassCutoffFrequency6000Hz,
                    FeatureValueNameLowpassCutoffFrequency8000Hz,
                    FeatureValueNameLowpassCutoffFrequencyOff
                };
            }
        }

        public static IReadOnlyList<string> FeatureValueNamesHighpassCutoffFrequencyOrderedList
        {
            get
            {
                return new List<string>
                {
                    FeatureValueNameHighpassCutoffFrequencyOff,
                    FeatureValueNameHighpassCutoffFrequency500Hz,
                    FeatureValueNameHighpassCutoffFrequency750Hz,
                    FeatureValueNameHighpassCutoffFrequency1000Hz,
                    FeatureValueNameHighpassCutoffFrequency1500Hz,
                    FeatureValueNameHighpassCutoffFrequency2000Hz
                };
            }
        }

        public static IReadOnlyList<string> FeatureValueNamesAmplitudeModulationOrderedList
        {
            get
            {
                return new List<string>
                {
                    FeatureValueNameAmplitudeModulationOff,
                    FeatureValueNameAmplitudeModulationMild,
                    FeatureValueNameAmplitudeModulationModerate,
                    FeatureValueNameAmplitudeModulationStrong
                };
            }
        }

        public static IReadOnlyList<string> FeatureValueNamesNatureSoundsUnifiedOrderedList
        {
            get
            {
                return new List<string>
                {
                    FeatureValueNameNatureSoundsUnifiedOff,
                    FeatureValueNameNatureSoundsUnifiedBeachWavesOnRock,
                    FeatureValueNameNatureSoundsUnifiedBrook,
                    FeatureValueNameNatureSoundsUnifiedIdyllicBeach,
                    FeatureValueNameNatureSoundsUnifiedOceanSurf,
                    FeatureValueNameNatureSoundsUnifiedOceanWaves,
                    FeatureValueNameNatureSoundsUnifiedOceanWavesOnShore
                };
            }
        }

        /// <summary>
        /// Maps a unified value to the per-side value, e.g. "Brook" with Left gives "Brook-Left".
        /// Off maps to Off for both sides. Any side other than Left gets the Right value. An
        /// unknown or null name returns null.
        /// </summary>
        public static string DeriveNatureSoundsFeatureValueNameFromNatureSoundsUnifiedFeatureValueName(
            string natureSoundsUnifiedFeatureValueName,
            HearingInstrumentSide side)
        {
            if (natureSoundsUnifiedFeatureValueName == FeatureValueNameNatureSoundsUnifiedOff)
            {
                return FeatureValueNameNatureSoundsOff;
            }
            else if (natureSoundsUnifiedFeatureValueName == FeatureValueNameNatureSoundsUnifiedBeachWavesOnRock)
            {
                if (side == HearingInstrumentSide.Left)
                {
                    return FeatureValueNameNatureSoundsBeachWavesOnRockLeft;
                }
                else
                {
                    return FeatureValueNameNatureSoundsBeachWavesOnRockRight;
                }
            }
            else if (natureSoundsUnifiedFeatureValueName == FeatureValueNameNatureSoundsUnifiedBrook)
            {
                if (side == HearingInstrumentSide.Left)
                {
                    return FeatureValueNameNatureSoundsBrookLeft;
                }
                else
                {
                    return FeatureValueNameNatureSoundsBrookRight;
                }
            }
            else if (natureSoundsUnifiedFeatureValueName == FeatureValueNameNatureSoundsUnifiedIdyllicBeach)
            {
                if (side == HearingInstrumentSide.Left)
                {
                    return FeatureValueNameNatureSoundsIdyllicBeachLeft;
                }
                else
                {
                    return FeatureValueNameNatureSoundsIdyllicBeachRight;
                }
            }
            else if (natureSoundsUnifiedFeatureValueName == FeatureValueNameNatureSoundsUnifiedOceanSurf)
            {
                if (side == HearingInstrumentSide.Left)
                {
                    return FeatureValueNameNatureSoundsOceanSurfLeft;
                }
                else
                {
                    return FeatureValueNameNatureSoundsOceanSurfRight;
                }
            }
            else if (natureSoundsUnifiedFeatureValueName == FeatureValueNameNatureSoundsUnifiedOceanWaves)
            {
                if (side == HearingInstrumentSide.Left)
                {
                    return FeatureValueNameNatureSoundsOceanWavesLeft;
                }
                else
                {
                    return FeatureValueNameNatureSoundsOceanWavesRight;
                }
            }
            else if (natureSoundsUnifiedFeatureValueName == FeatureValueNameNatureSoundsUnifiedOceanWavesOnShore)
            {
                if (side == HearingInstrumentSide.Left)
                {
                    return FeatureValueNameNatureSoundsOceanWavesOnShoreLeft;
                }
                else
                {
                    return FeatureValueNameNatureSoundsOceanWavesOnShoreRight;
                }
            }
            else
            {
                // unknown feature value
                return null;
            }
        }

        /// <summary>
        /// Reverse mapping that drops the side, e.g. "Ocean surf-Right" gives "Ocean surf". Unknown
        /// or null input returns null.
        /// </summary>
        public static string DeriveNatureSoundsUnifiedFeatureValueNameFromNatureSoundsFeatureValueName(
            string natureSoundsFeatureValueName)
        {
            if (natureSoundsFeatureValueName == FeatureValueNameNatureSoundsOff)
            {
                return FeatureValueNameNatureSoundsUnifiedOff;
            }
            else if (natureSoundsFeatureValueName == FeatureValueNameNatureSoundsBeachWavesOnRockLeft ||
                natureSoundsFeatureValueName == FeatureValueNameNatureSoundsBeachWavesOnRockRight)
            {
                return FeatureValueNameNatureSoundsUnifiedBeachWavesOnRock;
            }
            else if (natureSoundsFeatureValueName == FeatureValueNameNatureSoundsBrookLeft ||
                natureSoundsFeatureValueName == FeatureValueNameNatureSoundsBrookRight)
            {
                return FeatureValueNameNatureSoundsUnifiedBrook;
            }
            else if (natureSoundsFeatureValueName == FeatureValueNameNatureSoundsIdyllicBeachLeft ||
                natureSoundsFeatureValueName == FeatureValueNameNatureSoundsIdyllicBeachRight)
            {
                return FeatureValueNameNatureSoundsUnifiedIdyllicBeach;
            }
            else if (natureSoundsFeatureValueName == FeatureValueNameNatureSoundsOceanSurfLeft ||
                natureSoundsFeatureValueName == FeatureValueNameNatureSoundsOceanSurfRight)
            {
                return FeatureValueNameNatureSoundsUnifiedOceanSurf;
            }
            else if (natureSoundsFeatureValueName == FeatureValueNameNatureSoundsOceanWavesLeft ||
                natureSoundsFeatureValueName == FeatureValueNameNatureSoundsOceanWavesRight)
            {
                return FeatureValueNameNatureSoundsUnifiedOceanWaves;
            }
            else if (natureSoundsFeatureValueName == FeatureValueNameNatureSoundsOceanWavesOnShoreLeft ||
                natureSoundsFeatureValueName == FeatureValueNameNatureSoundsOceanWavesOnShoreRight)
            {
                return FeatureValueNameNatureSoundsUnifiedOceanWavesOnShore;
            }
            else
            {
                // unknown feature value
                return null;
            }
        }
    }
}
