/*
 * Tracks which smart adjustment definition the connected hearing instruments currently match and
 * exposes it as a bindable selection. ValidateSelection walks Adjustments and asks
 * CheckIfInstrumentIsSelected to compare each definition against every connected instrument for
 * one program index. It stores the result in SelectedDefinition, whose setter raises
 * PropertyChanged only when the reference changes. SelectDefinitionWithIndex instead sets the
 * selection directly by list position.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Common;
using Gandalf.Utils;
using Model;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

namespace Gandalf.Home.SmartAdjust
{
    public class SmartAdjustments : INotifyPropertyChanged
    {
        public SmartAdjustments(int environmentID)
        {
            EnvironmentID = environmentID;
        }

        public int EnvironmentID { get; set; }
        public ObservableCollection<SmartAdjustmentDefinition> Adjustments { get; set; } = new ObservableCollection<SmartAdjustmentDefinition>();
        public SmartAdjustmentUndo Left { get; set; }
        public SmartAdjustmentUndo Right { get; set; }

        SmartAdjustmentDefinition selectedDefinition;
        public SmartAdjustmentDefinition SelectedDefinition
        {
            get
            {
                return selectedDefinition;
            }
            set
            {
                if (selectedDefinition != value)
                {
                    selectedDefinition = value;
                    this.PropertyChanged.Raise(this, "SelectedDefinition");
                }
            }
        }

        /// <summary>
        /// Returns -1 when nothing is selected or the selected definition is not in Adjustments,
        /// since IndexOf then finds no element.
        /// </summary>
        public int SelectedDefinitionIndex
        {
            get
            {
                return Adjustments.IndexOf(selectedDefinition);
            }
        }

        /// <summary>
        /// Applies the definition offset to the instrument's default microphone volume and compares
        /// the result in UI units, so raw values that map to the same UI step count as equal; a
        /// muted instrument never matches.
        /// </summary>
        private static bool CompareUIAndDefinition(IHearingInstrument instrument, float definition, Volume instrumentValue)
        {
            float volumeAdjustment = definition / 6;
            int volume = instrument.DefaultMicrophoneVolume.CurrentVolume;
            // Negative offsets pull the volume toward 1: a default of 120 with -6 gives 1 + 120 *
            // 6 / 12 = 61. An offset of 0 takes the other branch and leaves the default unchanged.
            if (volumeAdjustment < 0)
            {
                volume = (int)(1 + volume * (12 + definition) / 12);
            }
            else
            {
                // Positive offsets move toward 255: a default of 120 with 3 gives (255 - 120) *
                // 0.5 + 120 = 187.5, truncated to 187.
                volume = (int)((255 - volume) * volumeAdjustment + volume);
            }
            var definitionVolumeUI = VolumeMapper.FromVolumeToUi(volume);

            var instrumentVolumeUI = VolumeMapper.FromVolumeToUi(instrumentValue.CurrentVolume);
            var instrumentMuted = instrumentValue.Muted;

            return definitionVolumeUI == instrumentVolumeUI && !instrumentMuted;
        }

		[SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator", Justification = "Arbitrary value", MessageId = "")]
		public static bool CheckIfInstrumentIsSelected(SmartAdjustmentDefinition definition, IHearingSystem system, int index)
        {
            // Stays false when no instruments are connected, so an empty system never matches;
            // otherwise every connected instrument must pass every check.
            bool match = false;

            foreach (var instrument in system.GetConnectedHearingInstruments())
            {
                // A NaN field means the definition does not constrain that setting, so its check
                // is skipped.
                if (!float.IsNaN(definition.MicrophoneVolume) && !CompareUIAndDefinition(instrument, definition.MicrophoneVolume, instrument.MicrophoneVolume)) return false;
                if (!float.IsNaN(definition.StreamerVolume) && !CompareUIAndDefinition(instrument, definition.StreamerVolume, instrument.DeviceVolume)) return false;


                var gainInfo = instrument.GainInfo;
                // Tone values are compared in quarter steps: 1.5 becomes (int)6 and must equal the
                // gain value exactly, while finer fractions are truncated toward zero.
                if (!float.IsNaN(definition.Treble) && (int)(4 * definition.Treble) != gainInfo.Treble) return false;
				// Middle is checked only on instruments that report support for it.
				if (!float.IsNaN(definition.Middle) && gainInfo.MiddleSupported && (int)(4 * definition.Middle) != gainInfo.Middle) return false;
				if (!float.IsNaN(definition.Bass) && (int)(4 * definition.Bass) != gainInfo.Bass) return false;

                var programSettings = instrument.GetProgramForIndex((ProgramIndex)index);
                if (!string.IsNullOrEmpty(definition.NoiseReduction))
                {
                    var advancedSetting = programSettings.GetCurrentFeatureValueNameForFeatureWithName("Pnr.Mode");
                    // A null current feature value skips the check instead of failing it, so an
                    // instrument lacking the feature can still match.
                    if (advancedSetting != null && advancedSetting != definition.NoiseReduction)
                        return false;
                }

                if (!string.IsNullOrEmpty(definition.WindNoiseReduction))
                {
                    var advancedSetting = programSettings.GetCurrentFeatureValueNameForFeatureWithName("WindNoiseReduction");
                    if (advancedSetting != null && advancedSetting != definition.WindNoiseReduction)
                        return false;
                }

                if (!string.IsNullOrEmpty(definition.SpeechFocus))
                {
                    var advancedSetting = programSettings.GetCurrentFeatureValueNameForFeatureWithName("Speech.Focus");
                    if (advancedSetting != null && advancedSetting != definition.SpeechFocus)
                        return false;
                }

                match = true;
            }

            return match;
        }

        public void SelectDefinitionWithIndex(int index)
        {
            // Any index outside the list, including -1, clears the selection.
            if (0 <= index && index < Adjustments.Count)
                SelectedDefinition = Adjustments[index];
            else
                SelectedDefinition = null;
        }

        public bool ValidateSelection(IHearingSystem system, int index)
        {
            SmartAdjustmentDefinition selectedDefinition = null;

            // Every definition is tested; when several match, the last one wins and an error is
            // traced for each extra match.
            foreach (var adjustment in Adjustments)
            {
                if (CheckIfInstrumentIsSelected(adjustment, system, index))
                {
                    if (selectedDefinition != null)
                    {
                        Mvx.Trace(MvxTraceLevel.Error, "Multiple smart adjustments are matched");
                    }

                    selectedDefinition = adjustment;
                }
            }

            // Returns true only when the selection reference changed, after the setter has already
            // raised PropertyChanged.
            if (selectedDefinition != SelectedDefinition)
            {
                SelectedDefinition = selectedDefinition;
                return true;
            }

            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
