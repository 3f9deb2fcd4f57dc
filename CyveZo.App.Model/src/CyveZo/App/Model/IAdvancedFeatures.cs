namespace CyveZo.App.Model
{
	/// <summary>
	/// Reads and changes feature values of the hearing system, by feature name and value name or
	/// index.
	/// </summary>
	public interface IAdvancedFeatures
	{
		#region Calculated

        /// <summary>
        /// Looks up the descriptor for the feature with the given name.
        /// </summary>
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
        /// Derive value index.
        /// </summary>
        /// <param name="beamwidthLevelFeatureValueName"></param>
        /// <param name="bandsplitLevelFeatureValueName"></param>
        /// <returns></returns>
        int DeriveIndexOfSpeechFocusFeatureValue(string beamwidthLevelFeatureValueName, string bandsplitLevelFeatureValueName);

        /// <summary>
        /// Derive value index.
        /// </summary>
        /// <param name="natureSoundsFeatureValueName"></param>
        /// <returns></returns>
        int DeriveIndexOfNatureSoundsUnifiedFeatureValue(string natureSoundsFeatureValueName);

		#endregion

		#region Default value, and current value, functions

		/// <summary>
		/// Raised when the default feature values change.
		/// </summary>
		event DefaultFeatureValuesChanged DefaultFeatureValuesChanged;
		int GetIndexOfDefaultFeatureValueForFeatureWithName(string featureName);
		string GetDefaultFeatureValueNameForFeatureWithName(string featureName);

		/// <summary>
		/// Raised when the current feature values change.
		/// </summary>
		event CurrentFeatureValuesChanged CurrentFeatureValuesChanged;
		int GetIndexOfCurrentFeatureValueForFeatureWithName(string featureName);
		string GetCurrentFeatureValueNameForFeatureWithName(string featureName);
		/// <summary>
		/// playMelody defaults to true, so callers must pass false to change a value without an
		/// audible cue.
		/// </summary>
		void SetCurrentFeatureValueToFeatureValueWithIndex(string featureName, int featureValueIndex, bool playMelody = true);
		void SetCurrentFeatureValueForFeatureWithName(string featureName, string featureValueName, bool playMelody = true);

		#endregion

		#region Feature on/off control

		bool AnyChangedFeatures();
		bool AnyChangedSoundEnhancerFeatures();
		bool AnyChangedTinnitusManagerFeatures();

		/// <summary>
		/// The reset methods also play a melody unless false is passed.
		/// </summary>
		void ResetAllFeatures(bool playMelody = true);
		void ResetSoundEnhancerFeatures(bool playMelody = true);
		void ResetTinnitusManagerFeatures(bool playMelody = true);

		#endregion
	}

}
