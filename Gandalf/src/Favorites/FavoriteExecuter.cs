/*
 * Applies a saved favorite to the current hearing system and keeps the stored selection flags in
 * step with it. ApplyFavorite first checks that some connected instrument runs a non-auto program.
 * It then either keeps the program already running or switches program, and pushes volumes, gains
 * and feature values through ApplyVolumeSettings. SetSelectedFavorite and ToggleSelectFavorite
 * update the in-memory IsSelected flag and save only those stored records whose flag actually
 * changes. The _isApplyingFavorite field links the program switch to the volume step, and any call
 * that reaches SetSelectedFavorite during the switch clears it.
 */
using System;
using System.Linq;
using Model;

namespace Gandalf.Favorites
{
    public class FavoriteExecuter : IFavoriteExecuter
    {
        private readonly IHearingModel _hearingModel;
        private readonly IFavoritesDataAccess _favoritesDataAccess;
        /// <summary>
        /// Set just before the program switch and read right after it. SetSelectedFavorite clears
        /// it, so a selection or DeselectFavorites run during the switch makes ApplyFavorite
        /// deselect the favorite instead of applying its volumes.
        /// </summary>
        private bool _isApplyingFavorite;

        public FavoriteExecuter(IHearingModel hearingModel, IFavoritesDataAccess favoritesDataAccess)
        {
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _favoritesDataAccess = favoritesDataAccess ?? throw new ArgumentNullException(nameof(favoritesDataAccess));
        }

        public void ApplyFavorite(Favorite favorite)
        {
            var hearingSystem = _hearingModel.CurrentHearingSystem;

            // CanApplyFavorite also returns false when no instrument is connected, because All on
            // an empty sequence is true.
            if (CanApplyFavorite(hearingSystem) == false)
            {
                return; //No point in continuing we do not have anything to select
            }

            try
            {
                // IsSelecting stays true for the whole apply, including the program switch, and
                // the finally block resets it even if a step throws.
                favorite.IsSelecting = true;

                var leftHi = hearingSystem.HILeft;
                var rightHi = hearingSystem.HIRight;

                // If favorite already used. Short cut to applying volume. No HI state change
                if (leftHi.State == HearingInstrumentState.Connected && rightHi.State == HearingInstrumentState.Connected && leftHi.SelectedProgramIndex == rightHi.SelectedProgramIndex && (int)rightHi.SelectedProgramIndex == favorite.ProgramIndex
                    || (leftHi.State == HearingInstrumentState.Connected && rightHi.State < HearingInstrumentState.Connected && (int)leftHi.SelectedProgramIndex == favorite.ProgramIndex)
                    || (leftHi.State < HearingInstrumentState.Connected && rightHi.State == HearingInstrumentState.Connected && (int)rightHi.SelectedProgramIndex == favorite.ProgramIndex))
                {
                    // Reached when the favorite's program is already running on every connected
                    // side, where a side whose state is below Connected does not count. For
                    // example, left on program 2, right not connected and favorite.ProgramIndex 2
                    // takes this path without a program change.
                    ApplyVolumeSettings(hearingSystem, favorite);
                    SetSelectedFavorite(favorite);
                }
                else
                {
                    // Selecting clears _isApplyingFavorite, so the flag has to be set after this
                    // call, not before it.
                    SetSelectedFavorite(favorite);
                    _isApplyingFavorite = true;

                    hearingSystem.SetSelectedProgramIndex((ProgramIndex)favorite.ProgramIndex, false);

                    // Still true only if nothing run during the program switch reached
                    // SetSelectedFavorite; otherwise the favorite is marked not selected and its
                    // volumes are skipped.
                    if (_isApplyingFavorite)
                    {
                        ApplyVolumeSettings(hearingSystem, favorite);
                        _isApplyingFavorite = false;
                    }
                    else
                        ToggleSelectFavorite(favorite, false);
                }
            }
            finally
            {
                favorite.IsSelecting = false;
            }
        }

        /// <summary>
        /// Passing null unselects every stored favorite of the current demo mode without selecting
        /// another.
        /// </summary>
        public void DeselectFavorites()
        {
            SetSelectedFavorite(null);
        }

        /// <summary>
        /// Always sets the in-memory flag, but writes to storage only when a stored record with
        /// this Id exists and holds the other value. A favorite that was never saved is not
        /// inserted here.
        /// </summary>
        public void ToggleSelectFavorite(Favorite favorite, bool toggleSelect)
        {
            favorite.IsSelected = toggleSelect;
            var favoriteInPersistence = _favoritesDataAccess.GetFavorite(favorite.Id);
            if (favoriteInPersistence != null && favoriteInPersistence.IsSelected != toggleSelect)
            {
                _favoritesDataAccess.SaveFavorite(favorite.ModelToDb(_hearingModel.DemoMode));
            }
        }

        /// <summary>
        /// Unselects and saves every stored favorite that is selected, has a different Id and
        /// belongs to the current demo mode, then selects the given one. With null, every record
        /// passes the Id test, so all selected favorites of that mode are unselected.
        /// </summary>
        private void SetSelectedFavorite(Favorite favorite)
        {
            _isApplyingFavorite = false;

            var selectedFavorites = _favoritesDataAccess.GetFavorites()
                .Where(x => x.IsSelected && x.Id != favorite?.Id && x.IsDemo == _hearingModel.DemoMode);

            foreach (var selectedFavorite in selectedFavorites)
            {
                selectedFavorite.IsSelected = false;
                _favoritesDataAccess.SaveFavorite(selectedFavorite);
            }

            if (favorite != null)
            {
                ToggleSelectFavorite(favorite, toggleSelect: true);
            }
        }

        /// <summary>
        /// Returns false when every connected instrument's selected program is an auto program; one
        /// non-auto program on either side is enough.
        /// </summary>
        private bool CanApplyFavorite(IHearingSystem hearingSystem)
        {
            if (hearingSystem.GetConnectedHearingInstruments().All(x => x.GetSelectedProgram().IsAutoProgram))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes left or right values according to each connected instrument's Side. Microphone
        /// volume is written only when it differs, and device volume only when the instrument has a
        /// device and the value differs. Gain is always written, and feature values are written
        /// when valid. When neither volume changed, Melody is set to SetPersonalization.
        /// </summary>
        private void ApplyVolumeSettings(IHearingSystem hearingSystem, Favorite favorite)
        {
            var connectedHearingInstruments = hearingSystem.GetConnectedHearingInstruments();

            foreach (var hearingInstrument in connectedHearingInstruments)
            {
                bool hasVolumeChanged = false;

                var isSideLeft = hearingInstrument.Side == HearingInstrumentSide.Left;

                Volume desiredMicrophoneVolume = isSideLeft ? favorite.MicrophoneVolumeLeft : favorite.MicrophoneVolumeRight;
                if (hearingInstrument.MicrophoneVolume != desiredMicrophoneVolume)
                {
                    hearingInstrument.MicrophoneVolume = desiredMicrophoneVolume;
                    hasVolumeChanged = true;
                }

                Volume desiredDeviceVolume = isSideLeft ? favorite.DeviceVolumeLeft : favorite.DeviceVolumeRight;
                if (hearingInstrument.HasDevice && hearingInstrument.DeviceVolume != desiredDeviceVolume)
                {
                    hearingInstrument.DeviceVolume = desiredDeviceVolume;
                    hasVolumeChanged = true;
                }

                GainInfo desiredGainInfo = isSideLeft ? favorite.GainInfoLeft : favorite.GainInfoRight;

                hearingInstrument.SetGainInfo(desiredGainInfo, false);

                var selectedProgram = hearingInstrument.GetSelectedProgram();

                SetFeatureValueIfValid(selectedProgram, "Pnr.Mode", favorite.NoiseValue);
                SetFeatureValueIfValid(selectedProgram, "Directionality.BeamwidthLevel", favorite.BeamwidthValue);
                SetFeatureValueIfValid(selectedProgram, "Directionality.BandsplitLevel", favorite.BandsplitValue);
                SetFeatureValueIfValid(selectedProgram, "WindNoiseReduction", favorite.WindValue);
                SetFeatureValueIfValid(selectedProgram, "Tsg.LowpassCutoffFrequency", favorite.LowpassCutoffFrequency);
                SetFeatureValueIfValid(selectedProgram, "Tsg.HighpassCutoffFrequency", favorite.HighpassCutoffFrequency);
                SetFeatureValueIfValid(selectedProgram, "Tsg.AmplitudeModulationAttenuation", favorite.AmplitudeModulation);
                SetFeatureValueIfValid(selectedProgram, "Tsg.NaturalSound.Unified", favorite.NatucyveZosUnified);
                if (!hasVolumeChanged)
                {
                    hearingInstrument.Melody = HearingInstrumentMelody.SetPersonalization;
                }
            }
        }

        /// <summary>
        /// Setting up a Favourite can be impacted by Frequency Filtering.
        /// This lowpass and/or Highpass frequency cutoff might not match the list of available values you can set
        /// between one program and the next. If there is no available value for favourite, we don't apply.
        /// Since there is no "WriteAsIndividualFeatureValue" for frequency cutoff,
        /// we validate that the value is possible (if it is, we set it).
        /// </summary>
        /// <param name="selectedProgram"> The specified program</param>
        /// <param name="featureName"> The Feature name</param>
        /// <param name="favoriteFeatureValue"> The Feature value from the Favourite</param>
        private void SetFeatureValueIfValid(IAdvancedFeatures selectedProgram, string featureName, string favoriteFeatureValue)
        {
            // A null descriptor means the selected program has no feature with this name, so
            // nothing is set.
            var feature = selectedProgram.GetFeatureDescriptorForFeatureWithName(featureName);
            if (feature != null)
            {
                var index = feature.GetIndexOfFeatureValueWithName(favoriteFeatureValue);
                if (index >= 0) //-1 means the value is not available in the feature values.
                {
                    selectedProgram.SetCurrentFeatureValueForFeatureWithName(featureName, favoriteFeatureValue, false);
                }
            }
        }
    }
}
