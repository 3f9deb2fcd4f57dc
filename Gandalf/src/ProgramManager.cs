using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PropertyUtility = Common.PropertyUtility;
using System.Threading.Tasks;
using System.Collections;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Common;
using Tracking = CyveZo.App.Tracking;
using Model;
using Gandalf.Favorites;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Gandalf.Classes;
using Gandalf.Nudging;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Resources;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Gandalf
{
    public class ProgramManager : IProgramManager
    {
        private const int AutomaticProgramChangeDelay = 700;
        private bool _trackTSGStatus;

        public bool TrackTSGStatus
        {
            get { return _trackTSGStatus; }
            set
            {
                if (_trackTSGStatus != value)
                {
                    _trackTSGStatus = value;

                    _tracker.CustomDimensionEvent().SetCustomDimension(_trackTSGStatus ? Tracking.Gandalf.Events.CustomDimension.TinnitusUsers : Tracking.Gandalf.Events.CustomDimension.NotTinnitusUsers, Tracking.Gandalf.Events.UserDimension.Users);
                }
            }
        }
        public ObservableCollection<ProgramInformation> AvailableProgramDefinitions { get; private set; }

        public event EventHandler AvailableProgramCollectionChanged;
        public event EventHandler ProgramSelectionChanged;
        public event EventHandler ProgramSelectionChangedWithSrc;
        public MvxCommand<ProgramInformation> TopCollectionViewItemClickCommand { get; private set; }
        public MvxCommand<int> CommonCenterPagedItemChangedCommand { get; private set; }
        public MvxCommand<ProgramInformation> UserActivityChangeProgramCommand { get; private set; }
        public MvxCommand StartDraggingCommand { get; private set; }
        public event EventHandler HearingSystemChanged;
        public event EventHandler ProgramChangeInitiated;

        private ProgramState ProgramState;

        internal readonly IHearingModel _hearingModel;
        private List<ProgramInformation> list;
        private readonly IFavoriteManager _favoriteManager;
        private readonly IFavoriteExecuter _favoriteExecuter;
        private readonly Tracking.ITracker _tracker;

        internal IHearingSystem hearingSystem;
        public IHearingInstrument hiLeft;
        public IHearingInstrument hiRight;

        private IHearingSystem HearingSystem
        {
            get
            {
                return this.hearingSystem;
            }
            set
            {
                DetachFromHearingSystem(hearingSystem);
                this.hearingSystem = value;
                AttachToHearingSystem(hearingSystem);
            }
        }

        public int AvailableIndexRight { get; set; }
        public int AvailableIndexLeft { get; set; }
        public ProgramInformation AvailableProgramInformationLeft
        {
            get
            {
                return GetProgramInformationForIndex(AvailableIndexLeft);
            }
        }

        public ProgramInformation AvailableProgramInformationRight
        {
            get
            {
                return GetProgramInformationForIndex(AvailableIndexRight);
            }
        }

        public bool IsInAutoProgram
        {
            get
            {
                foreach (var hearingInstrument in HearingSystem.GetConnectedHearingInstruments())
                {
                    if (!hearingInstrument.GetSelectedProgram().IsAutoProgram && hearingInstrument.BatteryChargerState == HIBatteryChargerState.Off)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public HIMixInState MixInState
        {
            get
            {
                foreach (var h in HearingSystem.GetConnectedHearingInstruments())
                    return h.MixInState;
                return HIMixInState.Off;
            }
        }

        public bool IsMixIn
        {
            get
            {
                return HearingSystem.GetConnectedHearingInstruments().Any(x => x.MixInState != HIMixInState.Off);
            }
        }
        public bool IsOnlyOneSideInMixIn
        {
            get
            {
                var hasOneSideInMixIn = HearingSystem.GetConnectedHearingInstruments().Any(x => x.MixInState != HIMixInState.Off);
                var hasOneSideNotInMixIn = HearingSystem.GetConnectedHearingInstruments().Any(x => x.MixInState == HIMixInState.Off);
                return hasOneSideInMixIn && hasOneSideNotInMixIn;
            }
        }

        public bool IsHIsConnected
        {
            get
            {
                return HearingSystem.AnyConnectedHearingInstruments() && !HearingSystem.IsHIsCharging();
            }
        }

        public bool CanSelectProgram
        {
            get
            {
                return IsHIsConnected && !IsInAutoProgram;
            }
        }

        public List<ProgramInformation> GetProgramInfoList
        {
            get
            {
                return this.list;
            }
        }

        public bool DidUISelectPreset { get; set; }
        public bool DidLocationTriggerPresetChange { get; set; }

        public ProgramManager(IHearingModel hearingModel, IFavoriteManager favoriteManager, IFavoriteExecuter favoriteExecuter, Tracking.ITracker tracker)
        {
            _hearingModel = hearingModel ?? throw new ArgumentNullException("hearingModel");
            _favoriteManager = favoriteManager ?? throw new ArgumentNullException("favoriteManager");
            _favoriteExecuter = favoriteExecuter ?? throw new ArgumentNullException("favoriteExecuter");
            _tracker = tracker;
            AvailableProgramDefinitions = new ObservableCollection<ProgramInformation>();
            ProgramState = new ProgramState(this);
            TopCollectionViewItemClickCommand = new MvxCommand<ProgramInformation>(OnTopItemClick);
            CommonCenterPagedItemChangedCommand = new MvxCommand<int>(OnCommonItemPageChanged);
            UserActivityChangeProgramCommand = new MvxCommand<ProgramInformation>(OnUserActivityChangeProgram);
            StartDraggingCommand = new MvxCommand(StopAutoProgramChangeTimer);
            autoProgramChangeTimer = new global::Common.Timer(TimeSpan.FromMilliseconds(AutomaticProgramChangeDelay));
            autoProgramChangeTimer.timerExpired += AutoProgramChangeTimerExpired;
            LoadProgramInfoList();
            if (_hearingModel.CurrentHearingSystem.AnyEnabledHighLevelTinnitusManagerFeaturesForStdFeaturesPrograms())
            {
                _tracker.CustomDimensionEvent().SetCustomDimension(Tracking.Gandalf.Events.CustomDimension.TinnitusUsers, Tracking.Gandalf.Events.UserDimension.Users);
                _trackTSGStatus = true;
            }
            else
            {
                _tracker.CustomDimensionEvent().SetCustomDimension(Tracking.Gandalf.Events.CustomDimension.NotTinnitusUsers, Tracking.Gandalf.Events.UserDimension.Users);
                _trackTSGStatus = false;
            }
            SetupHearingSystem();
        }

        void SetupHearingSystem()
        {
            _hearingModel.CurrentHearingSystemChanged += (IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem) =>
                {
                    HearingSystem = newHearingSystem;
                };
            AttachToHearingSystem(_hearingModel.CurrentHearingSystem);
        }

        private void LoadProgramInfoList()
        {
            if (list != null)
                return;
            try
            {
                var originalFileJson = Resources.Brand.programicons;
                list = (List<ProgramInformation>)JsonConvert.DeserializeObject(originalFileJson, typeof(List<ProgramInformation>));
            }
            catch (Exception exc)
            {
                throw new Exception("Deserialization crashed - has the ProgramInformation class or the json file been changed ?? ", exc);
            }
        }
        private int alignid;
        private async Task AlignUndefinedLastKnownVolumes()
        {
            // Each call takes a new generation number; after the 1750 ms wait only the latest call
            // still matches alignid, so a burst of selection changes fills undefined volumes and
            // raises ProgramSelectionChanged once, from the final one.
            var cid = ++this.alignid;
            await Task.Delay(1750);
            if (cid == this.alignid)
            {
                foreach (var hi in this.hearingSystem.GetConnectedHearingInstruments())
                {
                    // Only undefined last-known volumes are filled from the live instrument
                    // values, so volumes already recorded for the program are kept.
                    if (hi.GetSelectedProgram().LastKnownMicrophoneVolume.IsUndefined())
                        hi.GetSelectedProgram().LastKnownMicrophoneVolume = hi.MicrophoneVolume;
                    if (hi.GetSelectedProgram().LastKnownDeviceVolume.IsUndefined())
                        hi.GetSelectedProgram().LastKnownDeviceVolume = hi.DeviceVolume;
                }
                ProgramSelectionChanged.Raise(this, EventArgs.Empty);
            }
        }

        private void RaiseSelectedProgramWithSourceEvent()
        {
            ProgramSelectionChangedWithSrc.Raise(this, new ProgramTriggerSourceEventArgs(DidLocationTriggerPresetChange ? ProgramTriggerSource.Location : ProgramTriggerSource.Unknown));
            DidLocationTriggerPresetChange = false;
        }

        public void OnProgramSelectionChanged(SideDidProgramChange sides)
        {
            // Not awaited: the alignment runs in the background after its delay while the rest of
            // this handler goes on at once.
            AlignUndefinedLastKnownVolumes();
            ProgramChangeInitiated.Raise(this, EventArgs.Empty);
            // A selection the app made itself (tap, swipe, timer) has already set the indexes, so
            // the flag is cleared once and the instrument report is not mapped back onto the list.
            if (DidUISelectPreset)
                DidUISelectPreset = false;
            else
            {
                // Removal runs before addition so an auto program that just stopped being selected
                // leaves the list before the newly selected one is inserted after the last manual
                // program.
                RemoveAutoProgramsIfNotSelectedAndAreKnown();
                AddAutoProgramsIfSelectedAndNotKnown();
                if (HearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.MonauralLeft)
                {
                    SetSelectedProgramForMonaural(hiLeft);
                    RaiseSelectedProgramWithSourceEvent();
                }
                else if (HearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.MonauralRight)
                {
                    SetSelectedProgramForMonaural(hiRight);
                    RaiseSelectedProgramWithSourceEvent();
                }
                else if (HearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural)
                {
                    var foundSameSelectionLeft = SelectFavoriteIfHIProgramIsAFavorite(hiLeft);
                    var foundSameSelectionRight = SelectFavoriteIfHIProgramIsAFavorite(hiRight);

                    // Both sides matched a stored favorite, so the indexes were already set by
                    // SelectFavoriteIfHIProgramIsAFavorite.
                    if (foundSameSelectionLeft && foundSameSelectionRight)
                    {
                        ProgramSelectionChanged.Raise(this, EventArgs.Empty);
                        RaiseSelectedProgramWithSourceEvent();
                    }
                    else if (!foundSameSelectionLeft && !foundSameSelectionRight)
                    {
                        DeselectFavorite(hiLeft, hiRight);
                        // A side that is not in use or is charging has no valid program; it
                        // mirrors the other side's index so both cards point at the same entry.
                        if (hiLeft.State != HearingInstrumentState.InUse || hiLeft.BatteryChargerState == HIBatteryChargerState.On)
                        {
                            SetAvailableProgramIndex(hiRight);
                            AvailableIndexLeft = AvailableIndexRight;
                        }
                        else if (hiRight.State != HearingInstrumentState.InUse || hiRight.BatteryChargerState == HIBatteryChargerState.On)
                        {
                            SetAvailableProgramIndex(hiLeft);
                            AvailableIndexRight = AvailableIndexLeft;
                        }
                        else
                        {
                            SetAvailableProgramIndex(hiLeft);
                            SetAvailableProgramIndex(hiRight);
                        }
                        ProgramSelectionChanged.Raise(this, EventArgs.Empty);
                        RaiseSelectedProgramWithSourceEvent();

                    }
                    else if (!foundSameSelectionLeft)
                    {
                        // Left is not a favorite; if right cannot report, the favorite is cleared
                        // for both and right copies left's index.
                        if (hiRight.State != HearingInstrumentState.InUse || hiRight.BatteryChargerState == HIBatteryChargerState.On)
                        {
                            DeselectFavorite(hiLeft, hiRight);
                            SetAvailableProgramIndex(hiLeft);
                            AvailableIndexRight = AvailableIndexLeft;
                        }
                        else
                        {
                            SetAvailableProgramIndex(hiLeft);
                        }
                        ProgramSelectionChanged.Raise(this, EventArgs.Empty);
                        RaiseSelectedProgramWithSourceEvent();
                    }
                    else if (!foundSameSelectionRight)
                    {
                        // Mirror of the branch above with the sides swapped.
                        if (hiLeft.State != HearingInstrumentState.InUse || hiLeft.BatteryChargerState == HIBatteryChargerState.On)
                        {
                            DeselectFavorite(hiLeft, hiRight);
                            SetAvailableProgramIndex(hiRight);
                            AvailableIndexLeft = AvailableIndexRight;
                        }
                        else
                        {
                            SetAvailableProgramIndex(hiRight);
                        }
                        ProgramSelectionChanged.Raise(this, EventArgs.Empty);
                        RaiseSelectedProgramWithSourceEvent();
                    }
                }
            }
        }

        public bool SelectFavoriteIfHIProgramIsAFavorite(IHearingInstrument hi)
        {
            // Returning false makes the caller fall back to matching by program index.
            if (hi.GetSelectedProgram().IsAutoProgram)
            {
                return false; // auto programs are never favorites
            }

            Favorite favorite = _favoriteManager.GetFavoriteBasedOnSelectedHIProgram(hi);
            var index = GetIndexForFavorite(favorite);

            // The index is -1 when no favorite matches or its entry is no longer in
            // AvailableProgramDefinitions; the side's index then stays as it was.
            if (index > -1)
            {
                if (hi.Side == HearingInstrumentSide.Left)
                {
                    AvailableIndexLeft = index;
                    return true;
                }
                else if (hi.Side == HearingInstrumentSide.Right)
                {
                    AvailableIndexRight = index;
                    return true;
                }
            }
            return false;
        }

        void SetAvailableProgramIndex(IHearingInstrument hi)
        {
            var index = GetAvailableProgramIndex(hi.GetSelectedProgram());
            // An instrument program with no matching card leaves the side's previous index
            // untouched instead of writing -1.
            if (index == -1)
                return;

            if (hi.Side == HearingInstrumentSide.Left)
                AvailableIndexLeft = index;
            else
                AvailableIndexRight = index;
        }

        int GetAvailableProgramIndex(IProgram program)
        {
            if (program == null)
                return -1;

            foreach (var pi in AvailableProgramDefinitions)
            {
                // Matches on the instrument program slot, not the environment id, and returns the
                // first match, so a favorite entry with the same Index can be returned if it comes
                // first.
                if (pi.Index == (ushort)program.Index)
                    return AvailableProgramDefinitions.IndexOf(pi);
            }

            return -1;
        }

        void SetSelectedProgramForMonaural(IHearingInstrument hi)
        {
            if (SelectFavoriteIfHIProgramIsAFavorite(hi))
            {
                AlignAvailableIndexForMonaural();
                ProgramSelectionChanged.Raise(this, EventArgs.Empty);
            }
            else
            {
                DeselectFavorite(hi);
                // Both sides are set even in monaural mode; AlignAvailableIndexForMonaural then
                // copies the in-use side over the other.
                SetAvailableProgramIndex(hiLeft);
                SetAvailableProgramIndex(hiRight);
                AlignAvailableIndexForMonaural();
                ProgramSelectionChanged.Raise(this, EventArgs.Empty);
            }
        }

        void AlignAvailableIndexForMonaural()
        {
            // When both or neither side is in use, the indexes are left unchanged.
            if (hiLeft.IsInUse && !hiRight.IsInUse)
            {
                AvailableIndexRight = AvailableIndexLeft;
            }
            else if (hiRight.IsInUse && !hiLeft.IsInUse)
            {
                AvailableIndexLeft = AvailableIndexRight;
            }
        }

        void OnTopItemClick(ProgramInformation listItem)
        {
            DidUISelectPreset = true;
            StopAutoProgramChangeTimer();
            ChangeSelectedProgram(listItem);
            Mvx.Resolve<NudgingManager>().IncrementUseCount(listItem.EnvironmentId);
        }

        private int automaticProgramChangeIndex;
        private global::Common.Timer autoProgramChangeTimer;
        private void OnCommonItemPageChanged(int itemIndex)
        {
            // A swipe only previews the card: the write to the instruments is deferred until the
            // 700 ms timer expires, and every further swipe restarts it, so only the card the user
            // stops on is applied.
            automaticProgramChangeIndex = itemIndex;
            autoProgramChangeTimer?.Restart();
            DidUISelectPreset = true;
            // While one side runs an auto program, only the other side's index follows the swipe,
            // so the auto side keeps showing its own card.
            if (IsHiLeftOnlyAutoProgram())
            {
                automaticProgramChangeIndex = AvailableIndexRight = itemIndex;
            }
            else if (IsHiRightOnlyAutoProgram())
            {
                automaticProgramChangeIndex = AvailableIndexLeft = itemIndex;
            }
            else
            {
                AvailableIndexLeft = itemIndex;
                AvailableIndexRight = AvailableIndexLeft;
                automaticProgramChangeIndex = AvailableIndexLeft;
            }

            // writeToHearingInstrument is false, so only the UI indexes and the event change here;
            // AutoProgramChangeTimerExpired does the actual write.
            ChangeSelectedProgram(AvailableProgramDefinitions[itemIndex], false);
        }

        void OnUserActivityChangeProgram(ProgramInformation programInformation)
        {
            DidUISelectPreset = true;
            StopAutoProgramChangeTimer();
            ChangeSelectedProgram(programInformation);
        }

        void OnCommonItemClick(ProgramInformation listItem)
        {
            DidUISelectPreset = true;
            ChangeSelectedProgram(listItem);
        }

        public void ChangeSelectedProgram(ProgramInformation programInformation, bool writeToHearingInstrument = true)
        {
            // While every connected side is in an auto program (or charging), manual selection is
            // ignored entirely.
            if (IsInAutoProgram)
                return;

            // The argument may be a separate object from the one held in the list, so the matching
            // entry is looked up by index, environment id and favorite; if none matches, IndexOf
            // gives -1.
            var originalProgramInformation = AvailableProgramDefinitions.FirstOrDefault(prog =>
                                                                                        prog.Index == programInformation.Index
                                                                                        && prog.EnvironmentId == programInformation.EnvironmentId
                                                                                        && prog.Favorite == programInformation.Favorite);

            // Only the side not running an auto program takes the new card, except when the
            // configuration is monaural on that side, where both indexes are kept equal.
            if (hiLeft.GetSelectedProgram().IsAutoProgram && !hiRight.GetSelectedProgram().IsAutoProgram)
            {
                automaticProgramChangeIndex = AvailableIndexRight = AvailableProgramDefinitions.IndexOf(originalProgramInformation);
                if (HearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.MonauralRight)
                {
                    AvailableIndexLeft = AvailableIndexRight;
                }
            }
            else if (!hiLeft.GetSelectedProgram().IsAutoProgram && hiRight.GetSelectedProgram().IsAutoProgram)
            {
                automaticProgramChangeIndex = AvailableIndexLeft = AvailableProgramDefinitions.IndexOf(originalProgramInformation);
                if (HearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.MonauralLeft)
                {
                    AvailableIndexRight = AvailableIndexLeft;
                }

            }
            else
            {
                // Every entry point lands here, so automaticProgramChangeIndex always tracks the
                // last chosen card until the write completes.
                automaticProgramChangeIndex = AvailableIndexRight = AvailableIndexLeft = AvailableProgramDefinitions.IndexOf(originalProgramInformation);
            }

            if (!writeToHearingInstrument)
            {
                ProgramSelectionChanged.Raise(this, new WriteToHearingInstrumentEventArgs(writeToHearingInstrument));
                return;
            }

            // A favorite is applied through the executer, which writes its own settings; a plain
            // program is selected by slot and any active favorite is dropped.
            if (programInformation.Favorite != null)
            {
                _favoriteExecuter.ApplyFavorite(programInformation.Favorite);
            }
            else
            {
                hearingSystem.SetSelectedProgramIndex((ProgramIndex)programInformation.Index, false);
                DeselectFavorite(hiLeft, hiRight);
                // Re-reads the instrument selections so the indexes reflect what the instruments
                // accepted, e.g. when one side lacks the program.
                ReadjustIndexesAfterWritingToInstruments();
            }
            // -1 marks that no deferred change is pending; IsMuted and the timer handler both test
            // for it.
            automaticProgramChangeIndex = -1;
            ProgramSelectionChanged.Raise(this, new WriteToHearingInstrumentEventArgs(writeToHearingInstrument));
            // Reset here because OnProgramSelectionChanged may already have run synchronously
            // during the write.
            DidUISelectPreset = false;
        }

        private void ReadjustIndexesAfterWritingToInstruments()
        {
            switch (hearingSystem.GetHearingSystemConfiguration())
            {
                case HearingSystemConfiguration.Binaural:
                    AvailableIndexLeft = GetAvailableProgramIndex(hearingSystem.HILeft.GetSelectedProgram());
                    AvailableIndexRight = GetAvailableProgramIndex(hearingSystem.HIRight.GetSelectedProgram());
                    break;
                case HearingSystemConfiguration.MonauralLeft:
                    AvailableIndexRight = AvailableIndexLeft = GetAvailableProgramIndex(hearingSystem.HILeft.GetSelectedProgram());
                    break;
                case HearingSystemConfiguration.MonauralRight:
                    AvailableIndexRight = AvailableIndexLeft = GetAvailableProgramIndex(hearingSystem.HIRight.GetSelectedProgram());
                    break;
            }
        }

        internal void StopAutoProgramChangeTimer()
        {
            autoProgramChangeTimer?.StopTimer();
        }

        public void SelectFavoriteOnRegionChange(ProgramInformation listItem)
        {
            // The flag is consumed by RaiseSelectedProgramWithSourceEvent, which reports the
            // change as location-triggered and clears it.
            DidLocationTriggerPresetChange = true;
            OnTopItemClick(listItem);
        }

        public ProgramInformation GetProgramInformationForIndex(int index)
        {
            if (!AvailableIndexInRange(index))
                return null;

            return AvailableProgramDefinitions[index];
        }

        bool AvailableIndexInRange(int index)
        {
            return AvailableProgramDefinitions != null && index >= 0 && index < AvailableProgramDefinitions.Count;
        }

        public int GetIndexForProgramInformation(ProgramInformation pi)
        {
            return AvailableProgramDefinitions?.IndexOf(pi) ?? -1;
        }
        int GetIndexForFavorite(Favorite favorite)
        {
            if (favorite != null)
            {
                var pi = FindProgramInformationFavorite(favorite.Id);
                if (pi != null)
                    return GetIndexForProgramInformation(pi);
            }
            return -1;
        }

        public string GetProgramInformationName(ProgramInformation pi)
        {
            if (pi == null)
                return string.Empty;

            if (!IsFavorite(pi))
                return pi.NameHi;
            else
                return pi.Favorite.FriendlyName;
        }

        public string ProgramName
        {
            get
            {
                var pii = GetProgramInformationForIndex(AvailableIndexLeft);
                var pi = GetProgramInformationForIndex(AvailableIndexRight);

                // Both sides on the same entry, or both out of range, give a single name;
                // different entries give "Left | Right".
                if (pi == pii)
                {
                    return pii == null ? "" : pii.NameHi;
                }

                if (pii != null && pi != null)
                {
                    return (pii.NameHi + " | " + pi.NameHi);
                }
                if (pii != null)
                {
                    return pii.NameHi;
                }
                if (pi != null)
                {
                    return pi.NameHi;
                }
                return "";
            }
        }

        public bool IsInManualProgram()
        {
            if (hearingSystem.HearingSystemFullyConnected())
            {
                bool returnValue = true;
                foreach (var hi in hearingSystem.GetConnectedHearingInstruments())
                {
                    // All connected sides must be in a manual program; a partially connected
                    // system always counts as not manual.
                    returnValue = returnValue && hi.GetSelectedProgram().IsManualProgram;
                }
                return returnValue;
            }
            return false;
        }
        public bool IsManualProgram(ProgramInformation pi)
        {
            // The program slot numbers split plain entries into kinds: 0 to 3 manual, 6 to 8
            // streaming, 5, 9 and 10 automatic. Favorite entries never count as any of these
            // kinds.
            return pi.Index <= 3 && !IsFavorite(pi);
        }
        public bool IsStreamerProgram(ProgramInformation pi)
        {
            return (pi.Index == 6 || pi.Index == 7 || pi.Index == 8) && !IsFavorite(pi);
        }
        public bool IsAutoProgram(ProgramInformation pi)
        {
            return (pi.Index == 5 || pi.Index == 10 || pi.Index == 9) && !IsFavorite(pi);
        }
        public bool IsProgramInformationSelected(ProgramInformation pi)
        {
            return IsIndexSelected(GetIndexForProgramInformation(pi));
        }

        public bool IsConnected(ProgramSide programSide = ProgramSide.Both)
        {
            if (programSide == ProgramSide.Both)
            {
                return IsHIsConnected;
            }
            else if (programSide == ProgramSide.Left)
            {
                return hearingSystem.HILeft != null && hearingSystem.HILeft.State == HearingInstrumentState.InUse;
            }
            else if (programSide == ProgramSide.Right)
            {
                return hearingSystem.HIRight != null && hearingSystem.HIRight.State == HearingInstrumentState.InUse;
            }
            return false;
        }

        public bool IsMuted(ProgramInformation pi, ProgramSide programSide = ProgramSide.Both)
        {
            // A favorite's own stored volumes are used only while a deferred swipe is pending or
            // it is not the selected card; otherwise the live program volumes decide.
            if (pi.Favorite == null || (automaticProgramChangeIndex == -1 && IsProgramInformationSelected(pi)))
            {
                if (programSide == ProgramSide.Both)
                {
                    foreach (var hi in hearingSystem.GetConnectedHearingInstruments())
                    {
                        // AllPrograms is indexed by slot number, so pi.Index must lie within the
                        // instrument's program array.
                        var program = hi.AllPrograms[(int)pi.Index];
                        if (!IsSideSilent(hi, program))
                        {
                            return false;
                        }
                    }
                    return true;
                                
                }
                else if (programSide == ProgramSide.Left)
                {
                    return IsSideSilent(hiLeft, hiLeft.AllPrograms[(int)pi.Index]);           
                }
                else if (programSide == ProgramSide.Right)
                {
                    return IsSideSilent(hiRight, hiRight.AllPrograms[(int)pi.Index]);  
                }          
            }
            else
            {
                var favorite = pi.Favorite;
                if (favorite != null)
                {
                    if (programSide == ProgramSide.Both)
                    {
                        // Microphone mute is checked first; the streaming device volume is
                        // considered only when the program has a device.
                        var isMuted = favorite.MicrophoneVolumeLeft.Muted && favorite.MicrophoneVolumeRight.Muted;
                        if (isMuted)
                        {
                            IProgram hiProgram = GetProgramFromHI((ProgramIndex)favorite.ProgramIndex);
                            if (hiProgram != null && hiProgram.HasDevice)
                                isMuted = favorite.DeviceVolumeLeft.Muted && favorite.DeviceVolumeRight.Muted;
                        }
                        return isMuted;
                    }
                    else if (programSide == ProgramSide.Left)
                    {
                        var isMuted = favorite.MicrophoneVolumeLeft.Muted;
                        if (isMuted)
                        {
                            IProgram hiProgram = GetProgramFromHI((ProgramIndex)favorite.ProgramIndex);
                            if (hiProgram != null && hiProgram.HasDevice)
                                isMuted = favorite.DeviceVolumeLeft.Muted;
                        }
                        return isMuted;
                    }
                    else if  (programSide == ProgramSide.Right)
                    {
                        var isMuted = favorite.MicrophoneVolumeRight.Muted;
                        if (isMuted)
                        {
                            IProgram hiProgram = GetProgramFromHI((ProgramIndex)favorite.ProgramIndex);
                            if (hiProgram != null && hiProgram.HasDevice)
                                isMuted = favorite.DeviceVolumeRight.Muted;
                        }
                        return isMuted;
                    }
                }
            }
            return true;
        }

        protected bool IsSideSilent (IHearingInstrument hi, IProgram program)
        {
            // A side that is not in use counts as silent, so with Both, disconnected sides never
            // prevent the result from being "muted".
            if (hi.State == HearingInstrumentState.InUse)
            {
                if (program.HasDevice && !program.LastKnownDeviceVolume.Muted)
                {
                    return false;
                }
                if (!program.LastKnownMicrophoneVolume.Muted)
                {
                    return false;
                }
            }
            return true;
            
        }
        public bool IsIndexSelected(int newSelectedIndex)
        {
            // With the sides on different cards, a card counts as selected if either side is on
            // it; otherwise both sides must be on it.
            if (IsHiInTwoDifferentPrograms())
            {
                if (IsOneOfHIInAutoProgram())
                {
                    if (newSelectedIndex == AvailableIndexLeft || newSelectedIndex == AvailableIndexRight)
                        return true;
                }
                return newSelectedIndex == AvailableIndexLeft || newSelectedIndex == AvailableIndexRight;
            }

            return newSelectedIndex == AvailableIndexLeft && newSelectedIndex == AvailableIndexRight;
        }


        public bool IsFavorite(ProgramInformation pi)
        {
            return pi.Favorite != null;
        }

        public Favorite Favorite
        {
            get
            {
                ProgramInformation pii = GetProgramInformationForIndex(AvailableIndexLeft);
                ProgramInformation pi = GetProgramInformationForIndex(AvailableIndexRight);
                // A favorite is reported only when both sides are on the same entry or just one
                // side has a valid entry.
                if (pi == pii)
                {
                    return pii?.Favorite;
                }
                else if (pii != null && pi == null)
                {
                    return pii.Favorite;
                }
                else if (pii == null && pi != null)
                {
                    return pi.Favorite;
                }
                return null;
            }
        }

        public bool IsInFavorite
        {
            get
            {
                return Favorite != null;
            }
        }

        public bool IsOneOfHIInAutoProgram()
        {
            switch (HearingSystem.GetHearingSystemConfiguration())
            {
                case HearingSystemConfiguration.Binaural:
                    return hiLeft.GetSelectedProgram().IsAutoProgram || hiRight.GetSelectedProgram().IsAutoProgram;

                case HearingSystemConfiguration.MonauralLeft:
                    return hiLeft.GetSelectedProgram().IsAutoProgram;

                case HearingSystemConfiguration.MonauralRight:
                    return hiRight.GetSelectedProgram().IsAutoProgram;

                default:
                    return false;
            }
        }

        public bool IsHiLeftOnlyAutoProgram()
        {
            return hiLeft.GetSelectedProgram().IsAutoProgram && !hiRight.GetSelectedProgram().IsAutoProgram;
        }

        public bool IsHiRightOnlyAutoProgram()
        {
            return hiRight.GetSelectedProgram().IsAutoProgram && !hiLeft.GetSelectedProgram().IsAutoProgram;
        }

        public bool IsHiInTwoDifferentPrograms()
        {
            if (HearingSystem == null)
                return false;

            if (HearingSystem.GetHearingSystemConfiguration() != HearingSystemConfiguration.Binaural)
                return false;

            // Any side not in use makes the split state false, even if the stored indexes differ.
            foreach (var a in HearingSystem.HearingInstruments)
            {
                if (a.State != HearingInstrumentState.InUse)
                    return false;
            }

            return AvailableIndexLeft != AvailableIndexRight;
        }

        public bool IsInDifferentAutoPrograms
        {
            get
            {
                if (!IsHiInTwoDifferentPrograms())
                    return false;

                return hiLeft.GetSelectedProgram().IsAutoProgram && hiRight.GetSelectedProgram().IsAutoProgram;
            }
        }

        public bool IsProgramChangeOngoing
        {
            get
            {
                foreach (var h in HearingSystem.GetConnectedHearingInstruments())
                    if (h.OngoingProgramChange)
                        return true;
                return false;
            }
        }

        public ProgramInformation GetProgram(ProgramIndex programindex)
        {
            return AvailableProgramDefinitions.FirstOrDefault(x => x.Index == (ushort)programindex);
        }

        public IProgram GetProgramFromHI(ProgramIndex programIndex)
        {
            if (HearingSystem == null)
            {
                return null;
            }
            var h = HearingSystem.GetPairedHearingInstrument();
            if (h == null)
                return null;
            return h.GetProgramForIndex(programIndex);
        }

        public bool IsProgramAutoProgram(ProgramInformation pi)
        {
            foreach (var h in hearingSystem.HearingInstruments)
            {
                var program = h.GetProgramForIndex((ProgramIndex)pi.Index);
                if (h.IsInUse && program != null && program.IsAutoProgram)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsTSGEnabled(ProgramInformation pi)
        {
            foreach (var h in hearingSystem.HearingInstruments)
            {
                var program = h.GetProgramForIndex((ProgramIndex)pi.Index);
                if (h.IsInUse && program != null)
                {
                    return program.RequiredNoiseWithSoundVariationTinnitusManagerFeaturesEnabled() || program.RequiredNatureSoundsTinnitusManagerFeaturesEnabled();
                }
            }
            return false;
        }

        public string GetProgramName(ProgramIndex programindex)
        {
            // Throws if no entry has that slot, because FirstOrDefault then gives null.
            return AvailableProgramDefinitions.FirstOrDefault(x => x.Index == (ushort)programindex).NameHi;
        }

        public uint GetCurrentSelectedEnvironmentID()
        {
            return hearingSystem.GetHearingInstrumentWithBestAvailableState().GetSelectedProgram().UnifiedEnvironmentId;
        }

        public ProgramIndex? GetCurrentSelectedProgramIndex()
        {
            return GetCurrentSelectedProgram()?.Index;
        }

        public IProgram GetCurrentSelectedProgram()
        {
            return hearingSystem?.GetHearingInstrumentWithBestAvailableState().GetSelectedProgram();
        }

        void RemoveAutoProgramsIfNotSelectedAndAreKnown()
        {
            var indexDic = new Dictionary<ProgramIndex, ProgramInformation>();
            foreach (var p in AvailableProgramDefinitions.Where(p1 => IsAutoProgram(p1)))
            {
                var pi = p as ProgramInformation;
                var leftProgram = hiLeft.FittedPrograms.FirstOrDefault(x => (int)x.Index == pi.Index);
                var rightProgram = hiRight.FittedPrograms.FirstOrDefault(x => (int)x.Index == pi.Index);

                if (HearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural)
                {
                    // Binaural: an auto entry is dropped when neither side is in it, or when a
                    // side that is not in use is the only one in it.
                    if (leftProgram != null && leftProgram.Index != hiLeft.SelectedProgramIndex && leftProgram.IsAutoProgram && rightProgram != null && rightProgram.Index != hiRight.SelectedProgramIndex && rightProgram.IsAutoProgram)
                        indexDic[(ProgramIndex)pi.Index] = pi;
                    if (leftProgram != null && hiLeft.State != HearingInstrumentState.InUse && hiLeft.SelectedProgramIndex == leftProgram.Index && leftProgram.IsAutoProgram && hiLeft.SelectedProgramIndex != hiRight.SelectedProgramIndex)
                        indexDic[(ProgramIndex)pi.Index] = pi;
                    if (rightProgram != null && hiRight.State != HearingInstrumentState.InUse && hiRight.SelectedProgramIndex == rightProgram.Index && rightProgram.IsAutoProgram && hiRight.SelectedProgramIndex != hiLeft.SelectedProgramIndex)
                        indexDic[(ProgramIndex)pi.Index] = pi;
                }
                else if (HearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.MonauralLeft && leftProgram != null && leftProgram.Index != hiLeft.SelectedProgramIndex && leftProgram.IsAutoProgram)
                {
                    indexDic[(ProgramIndex)pi.Index] = pi;
                }
                else if (HearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.MonauralRight && rightProgram != null && rightProgram.Index != hiRight.SelectedProgramIndex && rightProgram.IsAutoProgram)
                {
                    indexDic[(ProgramIndex)pi.Index] = pi;
                }
            }
            foreach (var programInformation in indexDic.Values)
            {
                // Removal is done after the scan because removing while enumerating the Where
                // query would break it; the dictionary keeps one entry per slot.
                AvailableProgramDefinitions.Remove(programInformation);
            }
        }

        void AddAutoProgramsIfSelectedAndNotKnown()
        {
            if (IsOneOfHIInAutoProgram())
            {
                var programInfoList = GetProgramInfoList;
                AddAutoProgramFromHi(hiLeft, programInfoList);
                // Right is added only when it runs a different program from left, or when left is
                // out of use and cannot supply it.
                if (hiLeft.GetSelectedProgram().Index != hiRight.GetSelectedProgram().Index || (hiLeft.State != HearingInstrumentState.InUse && hiRight.State == HearingInstrumentState.InUse))
                {
                    AddAutoProgramFromHi(hiRight, programInfoList);
                }
            }
        }

        void AddAutoProgramFromHi(IHearingInstrument hi, List<ProgramInformation> programInfoList)
        {
            var autoPrograms = hi.AvailablePrograms.Where(p => p.IsAutoProgram);
            foreach (var program in autoPrograms)
            {
                // Only the currently selected auto program is added, only once, and only from a
                // side in use.
                if (program.Index == hi.SelectedProgramIndex && AvailableProgramDefinitions.All(x => x.Index != (int)program.Index) && hi.State == HearingInstrumentState.InUse)
                {
                    var newProgramInfo = GetProgram(programInfoList, program);
                    UpdateProgramNameIfIPhone(newProgramInfo);

                    var lastManualProgram = hi.AvailablePrograms.LastOrDefault(p => p.IsManualProgram);
                    if (lastManualProgram != null)
                    {
                        var manualPi = AvailableProgramDefinitions.FirstOrDefault(p => p.Index == (ushort)lastManualProgram.Index);
                        if (manualPi != null)
                        {
                            var index = AvailableProgramDefinitions.IndexOf(manualPi);
                            // The auto entry goes directly after the last manual entry; with no
                            // manual entry listed it is not added at all.
                            if (index != -1)
                                AvailableProgramDefinitions.Insert(index + 1, newProgramInfo);
                        }
                    }
                }
            }
        }

        private void HiPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var hi = sender as IHearingInstrument;
            switch (e.PropertyName)
            {
                case "State":
                    Refresh();
                    return;
                case "OngoingProgramChange":
                    // The new program is handled only once the instrument reports that the change
                    // has finished.
                    if (!hi.OngoingProgramChange)
                    {
                        HandleProgramChanged(hi);
                    }
                    return;
                case "MixInState":
                    HandleProgramChanged(hi);
                    return;
                case "AvailablePrograms":
                    UpdateAvailabelPrograms(hi);
                    return;
                default:
                    return;
            }
        }

        internal void HandleProgramChanged(IHearingInstrument hi)
        {
           // The program change state machine decides when enough sides have reported to update
           // the list.
           ProgramState.ProgramChangeState.TransitionToNextState(this, hi.Side);
        }

        private void UpdateAvailabelPrograms(IHearingInstrument hi)
        {
            // Pruning only runs when the list holds more entries than this instrument's manual and
            // streaming programs; favorite entries count too, so it can run while nothing is
            // stale.
            if (this.AvailableProgramDefinitions.Count > hi.AvailablePrograms.Count(x => x.IsManualProgram || x.IsStreamingProgram))
            {
                foreach (var item in AvailableProgramDefinitions.ToList())
                {
                    bool found = false;
                    foreach (var s in hearingSystem.GetPairedHearingInstruments())
                    {
                        // An entry stays if any paired instrument still offers its slot, so a
                        // program missing from just one side is kept.
                        found |= s.AvailablePrograms.Any(x => (int)x.Index == item.Index);
                    }
                    if (!found)
                    {
                        AvailableProgramDefinitions.Remove(item);
                        bool isBinaural = hearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural;
                        if (hi.Side == HearingInstrumentSide.Left)
                        {
                            // After a removal, the changed side copies the other side's index in
                            // binaural mode and falls back to the first card otherwise.
                            AvailableIndexLeft = isBinaural ? AvailableIndexRight : 0;
                        }
                        else
                        {
                            AvailableIndexRight = isBinaural ? AvailableIndexLeft : 0;
                        }
                    }
                }
            }

            LoadProgramsIfHIIsInUse(hi, AvailableProgramDefinitions);
            OnProgramSelectionChanged(SideDidProgramChange.None);
        }

        internal void LoadProgramsIfHIIsInUse(IHearingInstrument hi, ObservableCollection<ProgramInformation> programInformations)
        {
            if (hi == null)
            {
                return;
            }
            // A side is skipped only when it is both not in use and charging.
            if (hi.State != HearingInstrumentState.NotInUse || hi.BatteryChargerState == HIBatteryChargerState.Off)
            {
                LoadPrograms(hi, programInformations);
            }
        }

        private void ProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IProgram p = sender as IProgram;
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => p.Name))
            {
                UpdateProperty(p, e);
            }
        }

        private void UpdateProperty(IProgram p, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => p.Name))
            {
                foreach (var item in AvailableProgramDefinitions)
                {
                    if (item.Index == (ushort)p.Index)
                    {
                        item.NameHi = p.Name;
                        var index = AvailableProgramDefinitions.IndexOf(item);
                        UpdateProgramNameIfIPhone(item);
                        // Reassigning the same item raises a Replace notification so bound views
                        // redraw the new name.
                        AvailableProgramDefinitions[index] = item;
                        return;
                    }
                }
            }

        }

        /// <summary>
        /// The new system is stored before HearingSystemChanged is raised, so handlers already see
        /// it; HILeft and HIRight must not be null.
        /// </summary>
        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            hearingSystem = newHearingSystem;
            HearingSystemChanged.Raise(this, EventArgs.Empty);
            hiLeft = hearingSystem.HILeft;
            hiLeft.PropertyChanged += HiPropertyChanged;
            foreach (var item in hiLeft.AllPrograms)
            {
                item.PropertyChanged += ProgramPropertyChanged;
            }
            hiRight = hearingSystem.HIRight;
            hiRight.PropertyChanged += HiPropertyChanged;
            foreach (var pro in hiRight.AllPrograms)
            {
                pro.PropertyChanged += ProgramPropertyChanged;
            }
            TrackTSGStatus = hearingSystem.AnyEnabledHighLevelTinnitusManagerFeaturesForStdFeaturesPrograms();
            Refresh();
        }

        /// <summary>
        /// Must run before the fields are cleared; the handlers are removed from the old system's
        /// instruments so they no longer drive this manager.
        /// </summary>
        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= HiPropertyChanged;
            foreach (var item in oldHearingSystem.HILeft.AllPrograms)
            {
                item.PropertyChanged -= ProgramPropertyChanged;
            }
            oldHearingSystem.HIRight.PropertyChanged -= HiPropertyChanged;
            foreach (var pro in oldHearingSystem.HIRight.AllPrograms)
            {
                pro.PropertyChanged -= ProgramPropertyChanged;
            }
            hiLeft = null;
            hiRight = null;
            hearingSystem = null;
        }
        private void Refresh()
        {
            // A pending swipe is cancelled because the card positions it refers to may move once
            // the list is rebuilt.
            StopAutoProgramChangeTimer();
            ClearAndLoadPrograms();
            SideDidProgramChange sides = SideDidProgramChange.None;
            sides |= hiLeft.State == HearingInstrumentState.InUse ? SideDidProgramChange.Left : SideDidProgramChange.None;
            sides |= hiRight.State == HearingInstrumentState.InUse ? SideDidProgramChange.Right : SideDidProgramChange.None;
            if (sides != SideDidProgramChange.None)
            {
                OnProgramSelectionChanged(sides);
            }
        }

        internal void ClearAndLoadPrograms()
        {
            // A fresh collection is built and only swapped in by LoadPrograms when its contents
            // differ, so views are not reset for nothing.
            ObservableCollection<ProgramInformation> programInformations = new ObservableCollection<ProgramInformation>();
            LoadProgramsIfHIIsInUse(hiLeft, programInformations);
            LoadProgramsIfHIIsInUse(hiRight, programInformations);
        }
        private bool IsCollectionEqual(ObservableCollection<ProgramInformation> c1, ObservableCollection<ProgramInformation> c2)
        {
            if (c1 == c2)
                return true;

            if (c1 != null && c2 != null && c1.Count == c2.Count)
            {
                for (int i = 0; i < c1.Count; i++)
                {
                    // Compares items with Equals, position by position, so the same entries in
                    // another order count as a change.
                    if (!c1[i].Equals(c2[i]))
                        return false;
                }
                return true;
            }
            return false;
        }

        public void LoadPrograms(IHearingInstrument hi, ObservableCollection<ProgramInformation> programDefinitions)
        {
            List<ProgramInformation> piList = GetProgramInfoList;
            foreach (var program in hi.AvailablePrograms.Where(p => p.IsManualProgram || p.IsStreamingProgram))
            {
                var proginfo = GetProgram(piList, program);
                if (proginfo != null)
                {
                    // A slot is inserted once across both sides; favorites do not count, since
                    // they may share a slot with a plain program.
                    if (!AvailableProgramsContainsObject(programDefinitions.Where(p => !IsFavorite(p)), program))
                    {
                        int index = 0;
                        // Inserted entries keep the order: manual by slot, then streaming by slot,
                        // then favorites. E.g. with manual 0 and 2 listed, slot 1 goes before 2 at
                        // position 1.
                        var lastManualProgram = programDefinitions.LastOrDefault(p => hi.AvailablePrograms.Where(x => x.IsManualProgram).Any(hiP => (ushort)hiP.Index == p.Index && !IsFavorite(p)));
                        var lastStreamerProgram = programDefinitions.LastOrDefault(p => hi.AvailablePrograms.Where(x => x.IsStreamingProgram).Any(hiP => (ushort)hiP.Index == p.Index && !IsFavorite(p)));

                        if (IsManualProgram(proginfo))
                        {
                            if (lastManualProgram == null)
                                index = programDefinitions.Count(p => !IsFavorite(p));
                            else
                            {
                                var manualPi = programDefinitions.FirstOrDefault(x => IsManualProgram(x) && x.Index > proginfo.Index);
                                if (manualPi != null)
                                {
                                    index = programDefinitions.IndexOf(manualPi);
                                }
                                else
                                {
                                    index = programDefinitions.IndexOf(lastManualProgram) + 1;
                                }
                            }
                        }
                        else if (IsStreamerProgram(proginfo))
                        {
                            if (lastManualProgram == null && lastStreamerProgram == null)
                            {
                                index = programDefinitions.Count(p => !IsFavorite(p));
                            }
                            else if (lastManualProgram != null && lastStreamerProgram == null)
                            {
                                index = programDefinitions.IndexOf(lastManualProgram) + 1;
                            }
                            else
                            {
                                var streamerPi = programDefinitions.FirstOrDefault(x => IsStreamerProgram(x) && x.Index > proginfo.Index);
                                if (streamerPi != null)
                                {
                                    index = programDefinitions.IndexOf(streamerPi);
                                }
                                else
                                {
                                    index = programDefinitions.IndexOf(lastStreamerProgram) + 1;
                                }
                            }
                        }
                        programDefinitions.Insert(index, proginfo);
                    }
                }
            }

            // Inconsistent favorites are deleted before they are listed so no card points to a
            // program the instruments lack.
            _favoriteManager.DeleteInconsistentFavorites();
            var favorites = _favoriteManager.Favorites;
            foreach (var item in favorites)
            {
                var program = CreateProgramInformationFromFavorite(item);
                if (programDefinitions.Where(IsFavorite).All(x => x.Favorite.Id != program.Favorite.Id))
                {
                    programDefinitions.Add(program);
                }
            }

            // Unsubscribing first keeps exactly one handler, since LoadPrograms runs for each side
            // on every refresh.
            favorites.CollectionChanged -= OnFavoritesCollectionChanged;
            favorites.CollectionChanged += OnFavoritesCollectionChanged;

            if (!IsCollectionEqual(AvailableProgramDefinitions, programDefinitions))
            {
                foreach (ProgramInformation pi in programDefinitions)
                {
                    UpdateProgramNameIfIPhone(pi);
                }

                // The property is replaced rather than changed in place, so views must rebind
                // through AvailableProgramCollectionChanged.
                AvailableProgramDefinitions = programDefinitions;
                AvailableProgramCollectionChanged.Raise(this);

                _tracker.UserProfileEvent().SetUserProfile(favorites.Count.ToString(), Tracking.Gandalf.Events.UserProfile.AmountOfPersonalPrograms);
                int count = programDefinitions.Count(p => !IsFavorite(p));
                _tracker.CustomDimensionEvent().SetCustomDimension(count, Tracking.Gandalf.Events.UserDimension.ProgramCount);
                var countTsg = programDefinitions.Count(IsTSGEnabled);
                _tracker.UserProfileEvent().SetUserProfile(countTsg.ToString(), Tracking.Gandalf.Events.UserProfile.AmountOfTinnitusPrograms);
            }
        }

        bool AvailableProgramsContainsObject(IEnumerable<ProgramInformation> collection, IProgram program)
        {
            if (program == null)
            {
                return true;
            }

            foreach (var item in collection)
            {
                if (item.Index == (ushort)program.Index)
                    return true;
            }
            return false;
        }

        internal ProgramInformation GetProgram(List<ProgramInformation> piList, IProgram program)
        {
            ProgramInformation pi = null;
            foreach (var progInfo in piList)
            {
                if (program.UnifiedEnvironmentId == progInfo.EnvironmentId)
                {
                    // A JSON round trip gives a separate copy, so later edits to name and index do
                    // not change the shared template list.
                    pi = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(progInfo), typeof(ProgramInformation)) as ProgramInformation;
                    break;
                }
            }
            // Programs without a template still get an entry with no icons.
            if (pi == null)
            {
                pi = new ProgramInformation();
            }
            pi.EnvironmentId = program.UnifiedEnvironmentId;
            pi.Index = (ushort)program.Index;
            pi.NameHi = program.Name;
            UpdateProgramNameIfIPhone(pi);
            return pi;
        }

        internal ProgramInformation UpdateProgramNameIfIPhone(ProgramInformation programInfo)
        {
            if (programInfo.Index == 9)
                programInfo.NameHi = Strings.ProgramNameiPhone;
            return programInfo;
        }

        private void AutoProgramChangeTimerExpired(object sender, EventArgs e)
        {
            if (automaticProgramChangeIndex >= 0)
            {
                // The list can shrink while the timer runs, so the stored index is checked against
                // the current count.
                if (automaticProgramChangeIndex < AvailableProgramDefinitions.Count)
                {
                    ProgramInformation programInformation = AvailableProgramDefinitions[automaticProgramChangeIndex];

                    if (hearingSystem != null)
                    {
                        DidUISelectPreset = true;
                        ChangeSelectedProgram(programInformation);
                        _tracker.ProgramEvent().ChangedProgram((int)programInformation.Index, programInformation.EnvironmentId, "Card", IsInFavorite, "SmartPhone");
                        Mvx.Resolve<NudgingManager>().IncrementUseCount(NudgeItem.Cards);
                    }
                }
                // Cleared even when nothing was written, so a stale index is never applied twice.
                automaticProgramChangeIndex = -1;
            }
        }

        public bool HasHIChangedFromFavorite()
        {
            if (!IsInFavorite)
                return false;

            Favorite favorite = Favorite;
            Favorite snapShot = _favoriteManager.CreateFavoriteSnapShotFromHI();

            // Any difference from the stored favorite, or a program the paired instrument no
            // longer has, counts as changed.
            if (!snapShot.IsSameAs(favorite))
                return true;

            var hiProgram = GetProgramFromHI((ProgramIndex)snapShot.ProgramIndex);

            if (hiProgram == null)
                return true;

            return hiProgram.HasDevice && (snapShot.DeviceVolumeLeft != favorite.DeviceVolumeLeft || snapShot.DeviceVolumeRight != favorite.DeviceVolumeRight);
        }

        public void DeselectFavorite(params IHearingInstrument[] hearingInstruments)
        {
            // Favorites are kept while any given side is in an auto program or in environment 9;
            // an empty or null list always deselects.
            if(hearingInstruments?.Select(hi => hi.GetSelectedProgram()).All(sp => !sp.IsAutoProgram && sp.UnifiedEnvironmentId != 9) ?? true)
                _favoriteExecuter.DeselectFavorites();
        }

        private ProgramInformation FindProgramInformationFavorite(int favoriteId)
        {
            return AvailableProgramDefinitions.FirstOrDefault(x => x.Favorite != null && x.Favorite.Id == favoriteId);
        }

        public static ProgramInformation CreateProgramInformationFromFavorite(Favorite favorite)
        {
            return new ProgramInformation
            {
                EnvironmentId = favorite.ProgramEnvironmentId,
                Index = (ushort)favorite.ProgramIndex,
                Name = favorite.FriendlyName,
                NameHi = favorite.FriendlyName,
                Icon = "prg_favorite_m",
                IconBackground = "cards_themes_favorite",
                IconDisabled = "card_favorite_m",
                IconLarge = "card_favorite_l",
                IconExtraSmall = "card_favorite_xs",
                IconSmall = "card_favorite_s",
                IconLargeSelected = "N/A",
                IconMuted = "card_favorite_m",
                IconSelected = "N/A",
                Favorite = favorite
            };
        }

        private void OnFavoritesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var collection = sender as ObservableCollection<Favorite>;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var newFavorite in e.NewItems)
                    {
                        var favorite = newFavorite as Favorite;
                        var program = CreateProgramInformationFromFavorite(favorite);
                        // A favorite appended at the end of the favorites list is appended to the
                        // cards; otherwise it is placed relative to the card of the favorite after
                        // it.
                        if (e.NewStartingIndex == collection.Count - 1)
                        {
                            AvailableProgramDefinitions.Add(program);
                        }
                        else
                        {
                            var previous = collection[e.NewStartingIndex + 1];
                            var next = AvailableProgramDefinitions.FirstOrDefault(x => x.Favorite?.Id == previous.Id);
                            var iterations = AvailableProgramDefinitions.IndexOf(next);
                            if (iterations > -1)
                                AvailableProgramDefinitions.Insert(iterations, program);
                            else
                                AvailableProgramDefinitions.Add(program);
                        }
                        if (favorite.IsSelected)
                        {
                            ChangeSelectedProgram(program);
                        }
                    }
                    _tracker.UserProfileEvent().SetUserProfile(collection.Count.ToString(), Tracking.Gandalf.Events.UserProfile.AmountOfPersonalPrograms);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Favorite favorite in e.OldItems)
                    {
                        var pi = AvailableProgramDefinitions.FirstOrDefault(x => x.Favorite?.Id == favorite.Id);
                        var index = AvailableProgramDefinitions.IndexOf(pi);
                        // Removing the selected favorite first moves selection to the plain card
                        // for the current instrument program, or else the first card.
                        if (AvailableIndexLeft == index || AvailableIndexRight == index)
                        {
                            var currentSelectedIndex = hearingSystem.GetHearingInstrumentWithBestAvailableState().SelectedProgramIndex;
                            var index2 = AvailableProgramDefinitions.SingleOrDefault(x => !IsFavorite(x) && x.Index == (ushort)currentSelectedIndex);
                            if (index2 != null)
                            {
                                ChangeSelectedProgram(index2);
                            }
                            else if (AvailableProgramDefinitions.Count > 0)
                            {
                                ChangeSelectedProgram(AvailableProgramDefinitions[0]);
                            }
                        }
                        // Indexes at or after the removed card shift down by one so they keep
                        // pointing at the same entries.
                        if (index <= AvailableIndexLeft)
                        {
                            AvailableIndexLeft -= 1;
                        }
                        if (index <= AvailableIndexRight)
                        {
                            AvailableIndexRight -= 1;
                        }
                        AvailableProgramDefinitions.Remove(pi);
                    }
                    _tracker.UserProfileEvent().SetUserProfile(collection.Count.ToString(), Tracking.Gandalf.Events.UserProfile.AmountOfPersonalPrograms);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (Favorite favorite in e.NewItems)
                    {
                        var pi = AvailableProgramDefinitions.FirstOrDefault(x => x.Favorite?.Id == favorite.Id);
                        var index = AvailableProgramDefinitions.IndexOf(pi);
                        if (index > -1)
                        {
                            AvailableProgramDefinitions[index] = CreateProgramInformationFromFavorite(favorite);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // On reset every favorite card disappears, so a selection on a favorite is
                    // moved to the plain card for the instrument's current slot before the removal
                    // below.
                    if (IsInFavorite)
                    {
                        var pi = AvailableProgramDefinitions.FirstOrDefault(x => !IsFavorite(x) && x.Index == (ushort)hiLeft.GetSelectedProgram().Index);
                        AvailableIndexLeft = GetIndexForProgramInformation(pi);
                        AvailableIndexRight = AvailableIndexLeft;
                    }
                    else if (IsHiInTwoDifferentPrograms())
                    {
                        if (IsFavorite(AvailableProgramInformationLeft))
                        {
                            var pi = AvailableProgramDefinitions.FirstOrDefault(x => !IsFavorite(x) && x.Index == (ushort)hiLeft.GetSelectedProgram().Index);
                            ChangeSelectedProgram(pi);
                        }
                        else if (IsFavorite(AvailableProgramInformationRight))
                        {
                            var pi = AvailableProgramDefinitions.FirstOrDefault(x => !IsFavorite(x) && x.Index == (ushort)hiRight.GetSelectedProgram().Index);
                            ChangeSelectedProgram(pi);
                        }
                    }

                    foreach (var favorite in AvailableProgramDefinitions.Where(IsFavorite).ToList())
                    {
                        AvailableProgramDefinitions.Remove(favorite);
                    }
                    break;
            }
        }
    }
}
