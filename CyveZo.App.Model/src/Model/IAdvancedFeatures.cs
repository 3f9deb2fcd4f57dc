
namespace Model
{
    public delegate void DefaultFeatureValuesChanged();
    public delegate void CurrentFeatureValuesChanged();

    /// <summary>
    /// Named feature values of the hearing instrument, with default and current values addressed by
    /// index or name.
    /// </summary>
    public interface IAdvancedFeatures
    {
        FeatureDescriptor GetFeatureDescriptorForFeatureWithName(string featureName);

        bool AnyEnabledFeatures();

        bool AnyEnabledSoundEnhancerFeatures();

        bool AnyEnabledHighLevelSoundEnhancerFeatures();

        bool TSGEnabled { get; }

        bool AnyEnabledTinnitusManagerFeatures();

        bool RequiredNoiseWithSoundVariationTinnitusManagerFeaturesEnabled();

        bool RequiredNatureSoundsTinnitusManagerFeaturesEnabled();

        bool AnyEnabledHighLevelTinnitusManagerFeatures();

        /// <summary>
        /// Combines two feature value names into a single index.
        /// </summary>
        int DeriveIndexOfSpeechFocusFeatureValue(string beamwidthLevelFeatureValueName,
                                                 string bandsplitLevelFeatureValueName);

        int DeriveIndexOfNatureSoundsUnifiedFeatureValue(string natureSoundsFeatureValueName);

        event DefaultFeatureValuesChanged DefaultFeatureValuesChanged;

        int GetIndexOfDefaultFeatureValueForFeatureWithName(string featureName);

        string GetDefaultFeatureValueNameForFeatureWithName(string featureName);

        event CurrentFeatureValuesChanged CurrentFeatureValuesChanged;

        int GetIndexOfCurrentFeatureValueForFeatureWithName(string featureName);

        string GetCurrentFeatureValueNameForFeatureWithName(string featureName);

        /// <summary>
        /// Setting by index or name plays a melody on the instrument unless playMelody is false.
        /// </summary>
        void SetCurrentFeatureValueToFeatureValueWithIndex(string featureName,
            int featureValueIndex, bool playMelody = true);

        void SetCurrentFeatureValueForFeatureWithName(string featureName,
            string featureValueName, bool playMelody = true);

        bool AnyChangedFeatures();

        bool AnyChangedSoundEnhancerFeatures();

        bool AnyChangedTinnitusManagerFeatures();

        /// <summary>
        /// Resets return features to defaults; melody playback follows the same flag.
        /// </summary>
        void ResetAllFeatures(bool playMelody = true);

        void ResetSoundEnhancerFeatures(bool playMelody = true);

        void ResetTinnitusManagerFeatures(bool playMelody = true);
    }

    /// <summary>
    /// Members without a value count on from the previous one, so several names share a number: HC
    /// and UC are both 2, NO and EC are both 4 and 7 respectively... careful, HC is 1, HO 2, NC 3,
    /// NO 4, LC 5, LO 6, UC 2, EC 7, EO 8. Converting a number back to a name is therefore
    /// ambiguous.
    /// </summary>
    enum DeviceConfigurationToken
    {
        None = 0x00, 
        HC, 
        HO, 
        NC, 
        NO, 
        LC, 
        LO, 
        UC = 0x02, 
        EC = 0x07, 
        EO
    }

    enum ExtensionToken { A, B, C, D, E, F, G, H, I, J, K, L, M, N, O }
}
