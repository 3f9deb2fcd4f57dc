/*
 * Keeps an observable list of saved favorites for the current hearing system, ordered by Id, with
 * demo and live records kept apart by the demo flag. The constructor attaches to the current
 * hearing system and loads the list. If the store implements IFavoritesDataAccessEvents, its
 * update event is what inserts, replaces or removes list items, so the add and delete paths check
 * for that before changing the list themselves. New favorites must pass the count, name-length and
 * CanAddFavorite checks, then take their Id from the store. Hearing-system events restart geofence
 * monitoring, raise CanAddFavoriteEvent, or delete favorites that no longer match the instrument
 * programs; _hearingSystem is the shared state most methods read.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.Home.SmartAdjust;
using Gandalf.Location;
using Gandalf.ROS.Common;
using Plugin.Geofence;
using Plugin.Geofence.Abstractions;
using Persistence;
using Resources;

namespace Gandalf.Favorites
{
    public class FavoriteManager : IFavoriteManager
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<FavoriteManager>();

        readonly IHearingModel _hearingModel;
        readonly ILocationManager _locationManager;
        readonly IFavoritesDataAccess _favoritesDataAccess;
        readonly ISmartAdjustmentManager _smartAdjustmentManager;
        readonly IPermissionManager _permissionManager;

        /// <summary>
        /// Limits read from configuration as text in the constructor; int.Parse throws if a value
        /// is not a whole number, so construction fails on bad configuration.
        /// </summary>
        public readonly int MaxNumberOfFavorites;
        readonly int MinNumberOfCharacters;
        readonly int MaxNumberOfCharacters;

        /// <summary>
        /// Current hearing system, swapped by OnCurrentHearingSystemChanged; loading, adding and
        /// the consistency checks all read instruments through it, so it must be attached before
        /// any of them run.
        /// </summary>
        IHearingSystem _hearingSystem;
        /// <summary>
        /// Demo flag as of the last load, so Refresh reloads only when the model's flag has flipped
        /// since then.
        /// </summary>
        bool _isCurrentlyDemoMode;

        /// <summary>
        /// The constructor assigns this collection once and LoadFavorites refills the same instance
        /// through Reload, so subscribers bound to it stay attached.
        /// </summary>
        public ObservableCollection<Favorite> Favorites { get; private set; }

        /// <summary>
        /// Raised whenever something that CanAddFavorite inspects may have changed: a hearing
        /// system swap, an instrument State change or a selected program change.
        /// </summary>
        public event EventHandler CanAddFavoriteEvent;

        public FavoriteManager(IHearingModel hearingModel, ILocationManager locationManager,
                                IFavoritesDataAccess favoritesDataAccess, ISmartAdjustmentManager smartManager,
                                IPermissionManager permissionManager)
        {
            _hearingModel = hearingModel;
            _locationManager = locationManager;
            _favoritesDataAccess = favoritesDataAccess;
            _smartAdjustmentManager = smartManager;
            _permissionManager = permissionManager;

            _hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;
            _isCurrentlyDemoMode = _hearingModel.DemoMode;

            // Must run before LoadFavorites, because GetFavorites asks _hearingSystem for an
            // instrument to convert the stored records.
            AttachToHearingSystem(_hearingModel.CurrentHearingSystem);

            Favorites = new ObservableCollection<Favorite>();

            LoadFavorites();

            // The event hookup is optional; without it, DeleteFavorite removes items from the list
            // itself and the add methods add theirs.
            var updateableDataAccess = _favoritesDataAccess as IFavoritesDataAccessEvents;
            if (updateableDataAccess != null)
            {
                updateableDataAccess.FavoriteUpdated += FavoritesDataAccessEvents_FavoriteUpdated;
            }

            MaxNumberOfFavorites = int.Parse(CommonConfig.MaxNumberOfFavorites);
            MinNumberOfCharacters = int.Parse(CommonConfig.FavoriteNameMinLength);
            MaxNumberOfCharacters = int.Parse(CommonConfig.FavoriteNameMaxLength);

            // In demo mode geofence monitoring starts here; otherwise it waits for an instrument
            // State change in OnHiPropertyChanged. It runs after loading because it walks
            // Favorites.
            if (_hearingModel.DemoMode)
            {
                StartupFavoritesMonitoring();
            }
        }

        public void LoadFavorites()
        {
            Favorites.Reload(GetFavorites());
        }

        private void FavoritesDataAccessEvents_FavoriteUpdated(object sender, FavoriteUpdatedEventArgs e)
        {
            // Store change handler. Matching is by Id, so an object passed in by a caller and the
            // converted copy built here are treated as the same favorite.
            Favorite existingFavorite = Favorites.FirstOrDefault(f => f.Id == e.Favorite.Id);
            IHearingInstrument hearingInstrument = _hearingSystem.GetHearingInstrumentWithBestAvailableState();
            // The record is converted before the switch, even for a delete, where the converted
            // copy goes unused.
            Favorite favorite = e.Favorite.DbToModel(hearingInstrument);
            switch (e.Action)
            {
                case FavoriteUpdatedAction.Deleted:
                    if (existingFavorite != null)
                    {
                        // The geofence region is keyed by the Id as text, the same Id
                        // StartupFavoritesMonitoring uses when it creates regions.
                        _locationManager.StopMonitoring(existingFavorite.Id.ToString());
                        Favorites.Remove(existingFavorite);
                    }
                    break;
                case FavoriteUpdatedAction.Inserted:
                    // When AddFavorite saves, this handler can run inside SaveFavorite and insert
                    // the record first; the add methods then find the Id and skip their own Add.
                    if (existingFavorite == null)
                    {
                        // Keeps the list in Id order. With Ids [2, 5, 9] and a new Id 7, the last
                        // smaller one is 5 at index 1, so the new item goes in at index 2. If no
                        // Id is smaller, LastOrDefault gives null, IndexOf returns -1 and the item
                        // goes in at index 0.
                        int insertAtIndex = Favorites.IndexOf(Favorites.LastOrDefault(f => f.Id < favorite.Id)) + 1;
                        Favorites.Insert(insertAtIndex, favorite);
                    }
                    break;
                case FavoriteUpdatedAction.Updated:
                    if (existingFavorite != null)
                    {
                        int updateAtIndex = Favorites.IndexOf(existingFavorite);
                        // Index assignment replaces the item in place and raises a replace
                        // notification, so views refresh that row.
                        Favorites[updateAtIndex] = favorite;
                    }
                    break;
            }
        }

        void Refresh()
        {
            if (_isCurrentlyDemoMode != _hearingModel.DemoMode)
            {
                LoadFavorites();
                _isCurrentlyDemoMode = _hearingModel.DemoMode;
            }

            // Raised even when nothing was reloaded, since the new hearing system may differ in
            // what CanAddFavorite allows.
            CanAddFavoriteEvent.Raise(this, EventArgs.Empty);
        }

        public Favorite GetFavorite(int id)
        {
            return Favorites.FirstOrDefault(favorite => favorite.Id == id);
        }

        ObservableCollection<Favorite> GetFavorites()
        {
            IHearingInstrument hearingInstrument = _hearingSystem.GetHearingInstrumentWithBestAvailableState();

            // The demo flag is read at call time to pick the record set, and every record is
            // converted against the instrument in the best available state before sorting by Id.
            return new ObservableCollection<Favorite>(
                                 (from f in _hearingModel.DemoMode ? GetDemoFavorites() : GetLiveFavorites()
                                    select f.DbToModel(hearingInstrument))
                                        .OrderBy(x => x.Id));
        }

        IEnumerable<FavoriteDb> GetDemoFavorites()
        {
            // Each call fetches every stored record and keeps the demo ones; GetLiveFavorites
            // keeps the rest.
            return _favoritesDataAccess.GetFavorites().Where(favoriteDb => favoriteDb.IsDemo);
        }

        IEnumerable<FavoriteDb> GetLiveFavorites()
        {
            return _favoritesDataAccess.GetFavorites().Where(favoriteDb => !favoriteDb.IsDemo);
        }

        public Favorite AddFavorite(Favorite favorite)
        {
            // The count limit is tested first, so a full list gives MaxNumberOfFavoritesException
            // rather than the general ArgumentException from the CanAddFavorite test.
            if (Favorites.Count == MaxNumberOfFavorites)
                throw new MaxNumberOfFavoritesException("Cannot add more favorites to the database. The max number of favorites have been reached!");

            if (!HasFriendlyNameMinLength(favorite.FriendlyName))
                throw new ArgumentException("Cannot create favorite, favorite's FriendlyName must be min {MinNumberOfCharacters} characters long.");

            if (CanAddFavorite() != AddFavoriteEnumStatus.IsPossible)
                throw new ArgumentException("Cannot create favorite, FavoriteManager.CanAddFavorite method returned false.");

            // Gains are rebuilt from the instrument's defaults before saving, so the stored record
            // reflects the current instrument's gain layout.
            UpdateGainInfo(favorite);

            favorite.Created = DateTime.Now;

            // Only one favorite is selected at a time: every selected one is cleared and saved
            // before the new one is marked. The loop runs over a copy: saving raises the data access's
            // update event, which replaces the favorite in Favorites.
            foreach (var favoriteToBeUnselected in Favorites.Where(f => f.IsSelected).ToList())
            {
                favoriteToBeUnselected.IsSelected = false;
                FavoriteDb favoriteDb = favoriteToBeUnselected.ModelToDb(_hearingModel.DemoMode);
                _favoritesDataAccess.SaveFavorite(favoriteDb);
            }

            favorite.IsSelected = true;

            FavoriteDb favoriteDbNew = favorite.ModelToDb(_hearingModel.DemoMode);
            // The store's return value becomes the Id, and the list is matched on that Id.
            favorite.Id = _favoritesDataAccess.SaveFavorite(favoriteDbNew);

            // If the insert handler already added the converted record, the instance returned to
            // the caller is not necessarily the object held in Favorites.
            if (!Favorites.Any(f => f.Id == favorite.Id))
            {
                Favorites.Add(favorite);
            }

            return favorite;
        }

        public Favorite AddUnmodifiedFavorite(Favorite favorite)
        {
            if (Favorites.Count == MaxNumberOfFavorites)
                throw new MaxNumberOfFavoritesException("Cannot add more favorites to the database. The max number of favorites have been reached!");

            if (!HasFriendlyNameMinLength(favorite.FriendlyName))
                throw new ArgumentException("Cannot create favorite, favorite's FriendlyName must be min {MinNumberOfCharacters} characters long.");

            if (CanAddFavorite() != AddFavoriteEnumStatus.IsPossible)
                throw new ArgumentException("Cannot create favorite, FavoriteManager.CanAddFavorite method returned false.");

            UpdateGainInfo(favorite);

            // Unlike AddFavorite, the new favorite is stored unselected and the current selection
            // is not touched.
            favorite.IsSelected = false;
            var favoriteDb = favorite.ModelToDb(_hearingModel.DemoMode);
            favorite.Id = _favoritesDataAccess.SaveFavorite(favoriteDb);
            // As in AddFavorite, the insert event may already have added it; selection is left
            // unchanged.
            if (!Favorites.Any(f => f.Id == favorite.Id))
            {
                Favorites.Add(favorite);
            }

            return favorite;
        }

        /// <summary>
        /// The caller's gains are read before both sides are overwritten, because the defaults
        /// replace them. Only Bass, Middle and Treble carry over; every other GainInfo value comes
        /// from GainInfo.Default for the instrument's Info. Both incoming GainInfo values must be
        /// non-null.
        /// </summary>
        private void UpdateGainInfo(Favorite favorite)
        {
            GainInfo gainInfoLeft = favorite.GainInfoLeft;
            GainInfo gainInfoRight = favorite.GainInfoRight;

            IHearingInstrument hearingInstrument = _hearingSystem.GetHearingInstrumentWithBestAvailableState();
            favorite.GainInfoLeft = GainInfo.Default(hearingInstrument.Info);
            favorite.GainInfoLeft.Bass = gainInfoLeft.Bass;
            favorite.GainInfoLeft.Middle = gainInfoLeft.Middle;
            favorite.GainInfoLeft.Treble = gainInfoLeft.Treble;

            favorite.GainInfoRight = GainInfo.Default(hearingInstrument.Info);
            favorite.GainInfoRight.Bass = gainInfoRight.Bass;
            favorite.GainInfoRight.Middle = gainInfoRight.Middle;
            favorite.GainInfoRight.Treble = gainInfoRight.Treble;
        }

        public void UpdateFavoriteBasedOnCurrentHISettings(Favorite favorite)
        {
            // The favorite must already be in Favorites; the index is taken first and used after
            // the save to replace the list item.
            int indexForInsert = Favorites.IndexOf(favorite);
            SetupFavoriteBaseOnHISettings(favorite);
            _favoritesDataAccess.SaveFavorite(favorite.ModelToDb(_hearingModel.DemoMode));
            Favorites[indexForInsert] = favorite;
        }

        private void SetupFavoriteBaseOnHISettings(Favorite favorite)
        {
            IHearingInstrument connectedHearingInstrument = _hearingSystem.GetConnectedHearingInstrument();
            // With no connected instrument the favorite is left exactly as passed in, so a
            // snapshot stays a plain new Favorite.
            if (connectedHearingInstrument == null) return;
            IProgram selectedProgram = connectedHearingInstrument.GetSelectedProgram();
            favorite.ProgramEnvironmentId = selectedProgram.UnifiedEnvironmentId;
            favorite.ProgramIndex = (uint)selectedProgram.Index;

            IHearingInstrument leftHI = _hearingSystem.HILeft;
            IHearingInstrument rightHI = _hearingSystem.HIRight;
            // In a binaural fitting each side copies its own instrument's gains; otherwise both
            // sides copy the connected instrument's gains. Volumes are read from HILeft and
            // HIRight either way.
            bool binauralFitting = _hearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural;

            favorite.MicrophoneVolumeLeft = leftHI.MicrophoneVolume;
            favorite.GainInfoLeft = (binauralFitting) ? leftHI.GainInfo : connectedHearingInstrument.GainInfo;
            favorite.DeviceVolumeLeft = leftHI.DeviceVolume;
            favorite.MicrophoneVolumeRight = rightHI.MicrophoneVolume;
            favorite.GainInfoRight = (binauralFitting) ? rightHI.GainInfo : connectedHearingInstrument.GainInfo;
            favorite.DeviceVolumeRight = rightHI.DeviceVolume;

            // The feature values are copied only when the program has enabled sound enhancer
            // features; otherwise the favorite keeps whatever values it already held. The tinnitus
            // block below follows the same rule.
            if (selectedProgram.AnyEnabledHighLevelSoundEnhancerFeatures())
            {
                favorite.NoiseValue = selectedProgram.GetCurrentFeatureValueNameForFeatureWithName("Pnr.Mode");
                favorite.BeamwidthValue = selectedProgram.GetCurrentFeatureValueNameForFeatureWithName("Directionality.BeamwidthLevel");
                favorite.BandsplitValue = selectedProgram.GetCurrentFeatureValueNameForFeatureWithName("Directionality.BandsplitLevel");
                favorite.WindValue = selectedProgram.GetCurrentFeatureValueNameForFeatureWithName("WindNoiseReduction");
                favorite.SpeechValue = selectedProgram.GetCurrentFeatureValueNameForFeatureWithName("Speech.Focus");
            }

            if (selectedProgram.AnyEnabledHighLevelTinnitusManagerFeatures())
            {
                favorite.LowpassCutoffFrequency = selectedProgram.GetCurrentFeatureValueNameForFeatureWithName("Tsg.LowpassCutoffFrequency");
                favorite.HighpassCutoffFrequency = selectedProgram.GetCurrentFeatureValueNameForFeatureWithName("Tsg.HighpassCutoffFrequency");
                favorite.AmplitudeModulation = selectedProgram.GetCurrentFeatureValueNameForFeatureWithName("Tsg.AmplitudeModulationAttenuation");
                favorite.NatucyveZosUnified = selectedProgram.GetCurrentFeatureValueNameForFeatureWithName("Tsg.NaturalSound.Unified");
            }

            // The smart adjustment is looked up by program index and environment id; with no
            // selected definition the key is an empty string.
            var adjustment = _smartAdjustmentManager.GetAdjustmentFromEnvironment((int)favorite.ProgramIndex, (int)favorite.ProgramEnvironmentId);
            favorite.ActiveSmartButtonKey = adjustment.SelectedDefinition != null ? adjustment.SelectedDefinition.Id : string.Empty;
        }

        public void UpdateFavorite(Favorite favorite)
        {
            // Only the minimum name length is enforced here, not the maximum or uniqueness.
            if (!HasFriendlyNameMinLength(favorite.FriendlyName))
            {
                throw new ArgumentException("Cannot update favorite, favorites FriendlyName must be min {MinNumberOfCharacters} characters long.");
            }

            // The favorite must be in the list; the store save happens before the replacement by
            // index.
            int indexOfUpdatedFavorite = Favorites.IndexOf(favorite);
            _favoritesDataAccess.SaveFavorite(favorite.ModelToDb(_hearingModel.DemoMode));
            Favorites[indexOfUpdatedFavorite] = favorite;
        }

        public void DeleteFavorite(Favorite favorite)
        {
            if (favorite == null) return;

            _favoritesDataAccess.DeleteFavorite(favorite.Id);
            // A store that raises events removes the item through the Deleted handler, which also
            // stops its geofence monitoring.
            if (!(_favoritesDataAccess is IFavoritesDataAccessEvents))
            {
                Favorites.Remove(favorite);
            }
        }

        public void DeleteAllFavorites()
        {
            // All regions are stopped up front. The loop runs over a copy because, with an
            // event-raising store, each delete removes an item from Favorites, and the final Clear
            // covers stores that raise no events.
            _locationManager.StopMonitoringAllRegions();
            foreach (var favorite in Favorites.ToList())
            {
                _favoritesDataAccess.DeleteFavorite(favorite.Id);
            }
            Favorites.Clear();
        }

        public Favorite GetFavoriteBasedOnSelectedHIProgram(IHearingInstrument hearingInstrument)
        {
            // Without paired instruments, no favorite counts as matching.
            if (_hearingSystem.AnyPairedHearingInstruments())
            {
                IProgram selectedHiProgram = hearingInstrument.GetSelectedProgram();
                Favorite selectedFavorite = Favorites.FirstOrDefault(x => x.IsSelected);
                if (selectedFavorite == null) return null;
                // A match needs the selected favorite to have this instrument's environment and
                // program index, and the instrument's side to have the favorite's Bass, Middle and
                // Treble. Sound enhancer values are compared only when the program has those
                // features enabled; tinnitus values and volumes are not compared.
                if (selectedFavorite.ProgramEnvironmentId == selectedHiProgram.UnifiedEnvironmentId &&
                    selectedFavorite.ProgramIndex == (uint)selectedHiProgram.Index &&
                    AreGainsEqual(selectedFavorite, hearingInstrument))
                {
                    if (selectedHiProgram.AnyEnabledHighLevelSoundEnhancerFeatures())
                    {
                        if (AreSoundEnhancerValuesEqual(selectedFavorite, selectedHiProgram))
                        {
                            return selectedFavorite;
                        }
                        return null;
                    }
                    return selectedFavorite;
                }
            }
            return null;
        }

        bool AreVolumesEqual(Favorite favorite, IHearingInstrument hi)
        {
            // An instrument that is neither left nor right compares as unequal.
            if (hi.Side == HearingInstrumentSide.Left)
            {
                return AreVolumeLeftEqual(favorite, hi);
            }
            if (hi.Side == HearingInstrumentSide.Right)
            {
                return AreVolumeRightEqual(favorite, hi);
            }
            return false;
        }

        bool AreVolumeLeftEqual(Favorite favorite, IHearingInstrument hi)
        {
            return favorite.MicrophoneVolumeLeft == hi.MicrophoneVolume && favorite.DeviceVolumeLeft == hi.DeviceVolume;
        }

        bool AreVolumeRightEqual(Favorite favorite, IHearingInstrument hi)
        {
            return favorite.MicrophoneVolumeRight == hi.MicrophoneVolume && favorite.DeviceVolumeRight == hi.DeviceVolume;
        }

        /// <summary>
        /// Picks the favorite's gain for the instrument's side; an instrument with no side never
        /// matches.
        /// </summary>
        bool AreGainsEqual(Favorite favorite, IHearingInstrument hi)
        {
            if (hi.Side == HearingInstrumentSide.Left)
            {
                return AreGainsEqual(favorite.GainInfoLeft, hi);
            }
            if (hi.Side == HearingInstrumentSide.Right)
            {
                return AreGainsEqual(favorite.GainInfoRight, hi);
            }
            return false;
        }

        /// <summary>
        /// Compares the same three bands that UpdateGainInfo carries over.
        /// </summary>
        bool AreGainsEqual(GainInfo favoriteGainInfo, IHearingInstrument hi)
        {
            GainInfo hearingInstrumenGainInfo = hi.GainInfo;
            return hearingInstrumenGainInfo.Bass == favoriteGainInfo.Bass
                && hearingInstrumenGainInfo.Middle == favoriteGainInfo.Middle
                && hearingInstrumenGainInfo.Treble == favoriteGainInfo.Treble;
        }

        /// <summary>
        /// Each stored value name must equal the program's current value name for the matching
        /// feature, compared as strings.
        /// </summary>
        bool AreSoundEnhancerValuesEqual(Favorite favorite, IProgram hiProgram)
        {
            return favorite.NoiseValue == hiProgram.GetCurrentFeatureValueNameForFeatureWithName("Pnr.Mode") &&
                    favorite.BeamwidthValue == hiProgram.GetCurrentFeatureValueNameForFeatureWithName("Directionality.BeamwidthLevel") &&
                    favorite.BandsplitValue == hiProgram.GetCurrentFeatureValueNameForFeatureWithName("Directionality.BandsplitLevel") &&
                    favorite.WindValue == hiProgram.GetCurrentFeatureValueNameForFeatureWithName("WindNoiseReduction") &&
                    favorite.SpeechValue == hiProgram.GetCurrentFeatureValueNameForFeatureWithName("Speech.Focus");
        }

        /// <summary>
        /// Runs on every paired instrument in turn. The copy of Favorites is taken per instrument,
        /// so a favorite already removed from the list while the first instrument is checked is not
        /// rechecked on the second.
        /// </summary>
        public void DeleteInconsistentFavorites()
        {
            foreach (IHearingInstrument hearingInstrument in _hearingSystem.GetPairedHearingInstruments())
            {
                foreach (Favorite favorite in Favorites.ToList())
                {
                    IProgram programFavorite = hearingInstrument.GetProgramForIndex((ProgramIndex)favorite.ProgramIndex);
                    // A streaming program that is not fitted deletes the favorite; a fitted
                    // streaming program keeps it with no feature checks.
                    if (programFavorite.IsStreamingProgram && !programFavorite.IsFitted)
                    {
                        DeleteFavorite(favorite);
                    }
                    else if (!programFavorite.IsStreamingProgram)
                    {
                        // Cleared once the favorite has been deleted, so the feature checks below
                        // skip a favorite that is already gone.
                        bool needBeDeleted = true;
                        // A program that is unavailable or has a different environment sends the
                        // search to the other slots for the favorite's environment.
                        if (!programFavorite.IsAvailable ||
                            programFavorite.UnifiedEnvironmentId != favorite.ProgramEnvironmentId)
                        {
                            ushort? newProgramIndex = SearchForMovedProgramIndex(hearingInstrument, favorite);
                            if (!newProgramIndex.HasValue)
                            {
                                DeleteFavorite(favorite);
                                needBeDeleted = false;
                            }
                            else
                            {
                                // When the program moved to another slot, the favorite follows it
                                // and is saved before its features are checked against the
                                // program in the new slot.
                                favorite.ProgramIndex = newProgramIndex.Value;
                                UpdateFavorite(favorite);
                                // The program is fetched again so the feature checks run against
                                // the program in the new slot.
                                programFavorite = hearingInstrument.GetProgramForIndex((ProgramIndex)favorite.ProgramIndex);
                            }
                        }
                        if (needBeDeleted &&
                            (!IsFavoriteConsistentWithProgramsSoundEnhancementFeatures(favorite, programFavorite) ||
                             !IsFavoriteConsistentWithProgramsTinnitusManagerFeatures(favorite, programFavorite)))
                        {
                            DeleteFavorite(favorite);
                        }
                    }
                }
            }
        }

        private ushort? SearchForMovedProgramIndex(IHearingInstrument hearingInstrument, Favorite favorite)
        {
            // Scans slots First through Fourth in order and returns the first available one whose
            // environment matches. Example: a favorite in slot 2, with slot 1 unavailable and slot
            // 3 holding the environment, gets 3.
            for (ProgramIndex programIndex = ProgramIndex.First; programIndex <= ProgramIndex.Fourth; programIndex++)
            {
                IProgram programIndexed = hearingInstrument.GetProgramForIndex(programIndex);
                // The favorite's own slot is skipped: its program is no longer available or no
                // longer has the favorite's environment.
                if ((ushort)programIndex == favorite.ProgramIndex)
                {
                    continue;
                }
                if ((ushort)programIndex != favorite.ProgramIndex &&
                    programIndexed.IsAvailable &&
                    programIndexed.UnifiedEnvironmentId == favorite.ProgramEnvironmentId)
                {
                    return (ushort)programIndex;
                }
            }
            return null;
        }

        private bool IsFavoriteConsistentWithProgramsSoundEnhancementFeatures(Favorite favorite, IProgram programFavorite)
        {
            bool isSpeechValueNameEmpty = string.IsNullOrWhiteSpace(favorite.SpeechValue);
            bool isNoiseValueNameEmpty = string.IsNullOrWhiteSpace(favorite.NoiseValue);
            bool isMicroModeValueNameEmpty = string.IsNullOrWhiteSpace(favorite.BeamwidthValue);
            bool isBandSplitValueNameEmpty = string.IsNullOrWhiteSpace(favorite.BandsplitValue);
            bool isWindValueNameEmpty = string.IsNullOrWhiteSpace(favorite.WindValue);

            // The speech value is not part of this test, so a favorite whose only stored enhancer
            // value is speech counts as consistent.
            if (isMicroModeValueNameEmpty && isBandSplitValueNameEmpty && isNoiseValueNameEmpty && isWindValueNameEmpty)
            {
                // No sound enhancer feature is saved in favorite.
                return true;
            }

            if (!isSpeechValueNameEmpty && !CheckFeatureValueName(favorite.SpeechValue, "Speech.Focus", programFavorite))
                return false;

            if (!isNoiseValueNameEmpty && !CheckFeatureValueName(favorite.NoiseValue, "Pnr.Mode", programFavorite))
                return false;

            // Beamwidth and bandsplit are checked together, and only when both are stored; if only
            // one is stored, neither is checked.
            if (!isMicroModeValueNameEmpty && !isBandSplitValueNameEmpty &&
                (!CheckFeatureValueName(favorite.BeamwidthValue, "Directionality.BeamwidthLevel", programFavorite) ||
                !CheckFeatureValueName(favorite.BandsplitValue, "Directionality.BandsplitLevel", programFavorite)))
                    return false;
            
            if (!isWindValueNameEmpty && !CheckFeatureValueName(favorite.WindValue, "WindNoiseReduction", programFavorite))
                return false;

            return true;
        }

        /// <summary>
        /// Same scheme for tinnitus values, except that a favorite with none of them stored is
        /// consistent only when the program has TSG disabled.
        /// </summary>
        private bool IsFavoriteConsistentWithProgramsTinnitusManagerFeatures(Favorite favorite, IProgram programFavorite)
        {
            bool isAmplitudeModulationEmpty = string.IsNullOrWhiteSpace(favorite.AmplitudeModulation);
            bool isLowpassCutoffFrequencyEmpty = string.IsNullOrWhiteSpace(favorite.LowpassCutoffFrequency);
            bool isHighpassCutoffFrequencyEmpty = string.IsNullOrWhiteSpace(favorite.HighpassCutoffFrequency);
            bool isNatucyveZosUnifiedEmpty = string.IsNullOrWhiteSpace(favorite.NatucyveZosUnified);

            if (isAmplitudeModulationEmpty
                && isLowpassCutoffFrequencyEmpty
                && isHighpassCutoffFrequencyEmpty
                && isNatucyveZosUnifiedEmpty)
            {
                // No tinnitus manager feature is saved in favorite
                return !programFavorite.TSGEnabled;
            }
            if (!isAmplitudeModulationEmpty && !CheckFeatureValueName(favorite.AmplitudeModulation, "Tsg.AmplitudeModulationAttenuation", programFavorite))
                return false;
            if (!isLowpassCutoffFrequencyEmpty && !CheckFeatureValueName(favorite.LowpassCutoffFrequency, "Tsg.LowpassCutoffFrequency", programFavorite))
                return false;
            if (!isHighpassCutoffFrequencyEmpty && !CheckFeatureValueName(favorite.HighpassCutoffFrequency, "Tsg.HighpassCutoffFrequency", programFavorite))
                return false;
            if (!isNatucyveZosUnifiedEmpty && !CheckFeatureValueName(favorite.NatucyveZosUnified, "Tsg.NaturalSound.Unified", programFavorite))
                return false;

            return true;
        }

        private bool CheckFeatureValueName(string valueName, string featureName, IProgram programFavorite)
        {
            // A blank value name never matches a feature.
            if (string.IsNullOrWhiteSpace(valueName)) return false;
            FeatureDescriptor featureDescriptor = programFavorite.GetFeatureDescriptorForFeatureWithName(featureName);
            // A value is valid only if the program describes the feature, the descriptor lists
            // values, and the name is found there (index not -1).
            return featureDescriptor != null &&
                   featureDescriptor.FeatureValueDescriptors != null &&
                   (featureDescriptor.GetIndexOfFeatureValueWithName(valueName) != -1);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failing one is returned, so a disconnected
        /// system reports IsNotConnectedToHI even when the list is also full.
        /// </summary>
        public AddFavoriteEnumStatus CanAddFavorite()
        {
            if (!_hearingSystem.HearingSystemFullyConnected())
            {
                return AddFavoriteEnumStatus.IsNotConnectedToHI;
            }

            // The two tests scan the connected instruments separately, so streaming on one
            // instrument and mix-in on another also gives InStreamerAndMixInActive.
            if (_hearingSystem.GetConnectedHearingInstruments().Any(x => x.GetSelectedProgram().IsStreamingProgram))
            {
                if (_hearingSystem.GetConnectedHearingInstruments().Any(x => x.MixInState != HIMixInState.None))
                {
                    return AddFavoriteEnumStatus.InStreamerAndMixInActive;
                }
            }

            if (_hearingSystem.GetConnectedHearingInstruments().Any(x => x.GetSelectedProgram().IsAutoProgram))
            {
                return AddFavoriteEnumStatus.InAutoProgram;
            }

            if (_hearingSystem.GetConnectedHearingInstruments().Any(x => x.GetSelectedProgram().UnifiedEnvironmentId == HearingGlobals.DAIUnifiedEnvironmentId))
            {
                return AddFavoriteEnumStatus.InDAI;
            }

            // In a binaural fitting both sides must have the same selected program index.
            if (_hearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural &&
                !(_hearingSystem.HILeft.SelectedProgramIndex == _hearingSystem.HIRight.SelectedProgramIndex))
            {
                return AddFavoriteEnumStatus.TwoDifferentPrograms;
            }
            if (!FavoritesFreeSlots())
            {
                return AddFavoriteEnumStatus.MaximumNumberExceeded;
            }

            return AddFavoriteEnumStatus.IsPossible;
        }

        public bool HasFavorites()
        {
            return Favorites.Count > 0;
        }

        public bool HasRegionbasedFavorites()
        {
            return true;
        }

        public bool FavoritesFreeSlots()
        {
            return Favorites.Count < MaxNumberOfFavorites;
        }

        public bool HasFriendlyNameMinLength(string friendlyName)
        {
            // A null name fails this test and HasFriendlyNameMaxLength.
            return friendlyName != null && friendlyName.Length >= MinNumberOfCharacters;
        }

        public bool HasFriendlyNameMaxLength(string friendlyName)
        {
            return friendlyName != null && friendlyName.Length <= MaxNumberOfCharacters;
        }

        public bool IsFriendlyNameUnique(string friendlyName)
        {
            // Exact string equality, so names that differ only in letter case count as unique.
            return (Favorites.Count == 0) || (!Favorites.Any(x => x.FriendlyName == friendlyName));
        }

        /// <summary>
        /// The snapshot has no Id and is not saved or added to Favorites.
        /// </summary>
        public Favorite CreateFavoriteSnapShotFromHI()
        {
            Favorite snapshot = new Favorite();
            SetupFavoriteBaseOnHISettings(snapshot);

            return snapshot;
        }

        public int CountFavoritesWithGeotag()
        {
            // Counts favorites flagged for location, whether or not they have a position.
            return Favorites.Count(f => f.LocationEnabled);
        }

        private void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            // Handlers come off the old system before going on the new one, so events from the old
            // instruments stop reaching this manager.
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
            Refresh();
        }

        void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            // Subscribes to both side instruments and the system-level events;
            // DetachFromHearingSystem must undo exactly these four.
            _hearingSystem = newHearingSystem;
            _hearingSystem.HILeft.PropertyChanged += OnHiPropertyChanged;
            _hearingSystem.HIRight.PropertyChanged += OnHiPropertyChanged;
            _hearingSystem.HearingSystemConfigurationChanged += OnHearingSystemConfigurationChanged;
            _hearingSystem.HearingSystemFittingChanged += OnHearingSystemFittingChanged;
        }

        void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            // The old system must return the same HILeft and HIRight instances that were
            // subscribed, or these removals have no effect.
            oldHearingSystem.HILeft.PropertyChanged -= OnHiPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= OnHiPropertyChanged;
            oldHearingSystem.HearingSystemConfigurationChanged -= OnHearingSystemConfigurationChanged;
            oldHearingSystem.HearingSystemFittingChanged -= OnHearingSystemFittingChanged;
        }

        void OnHiPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is expected to be a HearingInstrument; the State branch reads its Side
            // and State.
            HearingInstrument hearingInstrument = sender as HearingInstrument;
            if (e.PropertyName == "State")
            {
                // Monitoring is restarted on a State change only when an instrument is connected
                // and no ROS installation is in progress.
                if (_hearingSystem.AnyConnectedHearingInstruments() && !ROSCacheHelper.HasOngoingInstallations())
                {
                    IHearingInstrument otherHi = hearingInstrument.Side == HearingInstrumentSide.Left ? _hearingSystem.HIRight : _hearingSystem.HILeft;
                    logger.Trace("HI side {0} - HI State {1} - Opposite State {2} ", hearingInstrument.Side, hearingInstrument.State, otherHi.State);
                    StartupFavoritesMonitoring();
                }

                CanAddFavoriteEvent.Raise(this, EventArgs.Empty);
            }
            else if (e.PropertyName == "SelectedProgramIndex")
            {
                CanAddFavoriteEvent.Raise(this, EventArgs.Empty);
            }
        }

        void OnHearingSystemConfigurationChanged(HearingSystemConfiguration hearingSystemConfiguration)
        {
            // An Unspecified configuration triggers no clean-up.
            if (hearingSystemConfiguration != HearingSystemConfiguration.Unspecified)
            {
                DeleteInconsistentFavorites();
            }
        }

        void OnHearingSystemFittingChanged()
        {
            DeleteInconsistentFavorites();
        }

        /// <summary>
        /// Check if startup need to create new geofencing regions for geotagged favorites.
        /// </summary>
        public void StartupFavoritesMonitoring()
        {
            // Nothing is set up without location permission.
            if (!_permissionManager.LocationPermissionIsGranted)
            {
                return;
            }
            if (CrossGeofence.IsInitialized && Favorites.Count > 0 && _locationManager.IsMonitoring())
            {
                return; // Setup phase has already created regions.
            }

            // Each favorite with a position gets a region keyed by its Id; monitoring for it
            // starts later in the IsLocationEnabled callback.
            foreach (Favorite favorite in Favorites.Where(f => f.HasPosition))
            {
                GeofenceCircularRegion region = _locationManager.CreateGeoFenceregion(favorite.Id, favorite.Latitude, favorite.Longitude);
                logger.Trace("StartupFavoritesMonitoring: {0}", region);

                // The lambda captures this iteration's region, so each callback starts monitoring
                // its own region.
                CrossGeofence.Current.IsLocationEnabled((value) =>
                {
                    IsLocationEnabled(value, region);
                });
            }
        }

        /// <summary>
        /// Starts monitoring the region only when location is enabled; otherwise it logs a warning
        /// and the region is never monitored.
        /// </summary>
        static void IsLocationEnabled(bool value, GeofenceCircularRegion region)
        {
            if (value)
            {
                logger.Info("Location is Enabled !!!!!");
                CrossGeofence.Current.StartMonitoring(region);
                return;
            }
            logger.Warn("Location is NOT Enabled !!!!!");
        }
    }
}
