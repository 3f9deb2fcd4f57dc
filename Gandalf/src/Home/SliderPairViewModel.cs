/*
 * Drives a pair of mutable sliders that show either microphone or device volume for the left and
 * right hearing instruments, with BottomSlider showing the left side and TopSlider the right.
 * AdjustVolumes is the central entry point: hearing-system events, the collapse/split command and
 * a debounced timer all call it, and it picks one- or two-instrument handling. In the combined
 * view a left/right difference does not split the sliders at once; ScheduleVolumeDifferent waits
 * until three seconds pass without a new request and then calls AdjustVolumes(true), whose force
 * flag is what allows the split. Subclasses choose the volume kind through IsVolumeSlider and
 * IsTSGSlider and react through the virtual Do* hooks.
 */
using System;
using System.Collections.Specialized;
using Gandalf.Classes;
using Gandalf.Managers.VolumeManager;
using Model;
using MvvmCross.Core.ViewModels;
using System.Threading.Tasks;

namespace Gandalf.Home
{
    public abstract class SliderPairViewModel : HIConnectedViewModel
    {
        private MuteSliderViewModel topSlider;

        /// <summary>
        /// True makes every volume read, default value and label use microphone volume; false uses
        /// device volume and program or accessory names.
        /// </summary>
        internal abstract bool IsVolumeSlider { get; }

        /// <summary>
        /// When true, a TSG mismatch between the two selected programs hides the split icon and
        /// counts as a left/right difference in the combined view.
        /// </summary>
        internal abstract bool IsTSGSlider { get; }

        /// <summary>
        /// Set in the constructor to a command whose bool argument is the new split state.
        /// </summary>
        public IMvxCommand CollapseSplitCommand
        {
            get
            {
                return collapseSplitCommand;
            }
            set
            {
                if (collapseSplitCommand != value)
                {
                    collapseSplitCommand = value;
                    RaisePropertyChanged("CollapseSplitCommand");
                }
            }
        }

        public MuteSliderViewModel TopSlider
        {
            get
            {
                return topSlider;
            }
            set
            {
                if (topSlider != value)
                {
                    topSlider = value;
                    RaisePropertyChanged("TopSlider");
                }
            }
        }

        /// <summary>
        /// Shows the left instrument; the setter is private, so only the constructor assigns it.
        /// </summary>
        public MuteSliderViewModel BottomSlider
        {
            get
            {
                return bottomSlider;
            }

            private set
            {
                if (value != bottomSlider)
                {
                    bottomSlider = value;
                    RaisePropertyChanged("BottomSlider");
                }
            }
        }

        public bool SplitIconVisible
        {
            get
            {
                return splitIconVisible;
            }
            set
            {
                if (splitIconVisible != value)
                {
                    splitIconVisible = value;
                    RaisePropertyChanged("SplitIconVisible");
                }
            }
        }

        public string SplitIcon
        {
            get
            {
                return splitIcon;
            }
            set
            {
                if (splitIcon != value)
                {
                    splitIcon = value;
                    RaisePropertyChanged("SplitIcon");
                }
            }
        }

        public string CollapseIcon
        {
            get
            {
                return collapseIcon;
            }
            set
            {
                if (collapseIcon != value)
                {
                    collapseIcon = value;
                    RaisePropertyChanged("CollapseIcon");
                }
            }
        }

        public GNColor SplitTint
        {
            get
            {
                return splitTint;
            }
            set
            {
                if (splitTint != value)
                {
                    splitTint = value;
                    RaisePropertyChanged("SplitTint");
                }
            }
        }

        public GNColor CollapseTint
        {
            get
            {
                return collapseTint;
            }
            set
            {
                if (collapseTint != value)
                {
                    collapseTint = value;
                    RaisePropertyChanged("CollapseTint");
                }
            }
        }

        public bool SplitCollapsEnabled
        {
            get
            {
                return splitCollapsEnabled;
            }
            set
            {
                if (splitCollapsEnabled != value)
                {
                    splitCollapsEnabled = value;
                    RaisePropertyChanged("SplitCollapsEnabled");
                }
            }
        }

        /// <summary>
        /// True shows each side on its own slider; false shows one common value. Set by the
        /// collapse/split command and by forced adjustments, and cleared whenever only one
        /// instrument is in use.
        /// </summary>
        public bool IsSplit
        {
            get
            {
                return split;
            }
            set
            {
                if (split != value)
                {
                    split = value;
                    RaisePropertyChanged("IsSplit");
                }
            }
        }

        /// <summary>
        /// Gates whether the combined view writes slider values and mute states;
        /// UpdateCommonSliderFromOneInstrument sets it back to true.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    RaisePropertyChanged("Enabled");
                }
            }
        }

        private bool enabled = true;

        public SliderPairViewModel(IVolumeManager volumeManager) : base(volumeManager)
        {
            CollapseIcon = "icon_split1_s";
            SplitIcon = "icon_split2_s";
            CollapseTint = SplitTint = SharedThemeManager.DarkTheme.Element;
            SplitIconVisible = true;
            SplitCollapsEnabled = true;

            // Both sliders are created before their commands are bound; AdjustVolumes checks them
            // for null only in its no-instrument branch.
            TopSlider = new MuteSliderViewModel();
            BottomSlider = new MuteSliderViewModel();

            TopSlider.MuteUnmuteCommand = new MvxCommand<bool>(DoTopMuteUnMuteCommand);
            TopSlider.Slider.SlideChanging = new MvxCommand<float>(DoTopSliderChanging);
            TopSlider.Slider.SlideChanged = new MvxCommand<float>(DoTopSliderChanged);

            BottomSlider.MuteUnmuteCommand = new MvxCommand<bool>(DoBottomMuteUnMuteCommand);
            BottomSlider.Slider.SlideChanging = new MvxCommand<float>(DoBottomSliderChanging);
            BottomSlider.Slider.SlideChanged = new MvxCommand<float>(DoBottomSliderChanged);

            // The argument becomes the new split state, then AdjustVolumes runs unforced so the
            // sliders reflect it before the subclass hook runs.
            CollapseSplitCommand = new MvxCommand<bool>((b) =>
            {
                IsSplit = b;
                AdjustVolumes();

                DoCollapseSplitCommand();
            });
        }

        /// <summary>
        /// Hook run after every collapse/split toggle, once the sliders have been updated for the
        /// new state.
        /// </summary>
        internal virtual void DoCollapseSplitCommand()
        {
        }

        internal virtual void DoTopMuteUnMuteCommand(bool muted)
        {
        }

        internal virtual void DoTopSliderChanging(float value)
        {
        }

        /// <summary>
        /// The default stores the final drag value back into the slider; an override that skips
        /// base leaves Value unchanged.
        /// </summary>
        internal virtual void DoTopSliderChanged(float value)
        {
            TopSlider.Slider.Value = value;
        }

        internal virtual void DoBottomMuteUnMuteCommand(bool muted)
        {
        }

        internal virtual void DoBottomSliderChanging(float value)
        {
        }

        internal virtual void DoBottomSliderChanged(float value)
        {
            BottomSlider.Slider.Value = value;
        }

        /// <summary>
        /// Chooses the layout from which instruments are in use: both gives the two-instrument
        /// path, one forces a collapsed single view without a split icon, and none only disables
        /// both sliders without touching their values. force is passed on as the permission to
        /// split when the sides differ; among the shown callers only the debounced timer passes
        /// true.
        /// </summary>
        public void AdjustVolumes(bool force = false)
        {
            var lHi = HearingSystem.HILeft;
            var rHi = HearingSystem.HIRight;

            if (lHi.IsInUse && rHi.IsInUse)
            {
                // With both sides in use, the split icon hides only on a TSG slider whose two
                // selected programs disagree on TSG.
                SplitIconVisible = lHi.GetSelectedProgram().TSGEnabled == rHi.GetSelectedProgram().TSGEnabled || !IsTSGSlider;
                UpdateVolumeUsingTwoInstruments(lHi, rHi, force);
            }
            else if (lHi.IsInUse)
            {
                IsSplit = false;
                UpdateVolumeUsingOneInstrument(lHi);

                SplitIconVisible = false;
            }
            else if (rHi.IsInUse)
            {
                IsSplit = false;
                UpdateVolumeUsingOneInstrument(rHi);

                SplitIconVisible = false;
            }
            else if (TopSlider != null && BottomSlider != null)
            {
                TopSlider.Enabled = false;
                BottomSlider.Enabled = false;
            }
        }

        /// <summary>
        /// Builds the combined view for two in-use instruments or hands off to per-side handling.
        /// forceSplit is the only way this method turns a combined view into a split one, either at
        /// the start or after comparing last known volumes, where it sets IsSplit and recurses once
        /// with forceSplit false.
        /// </summary>
        private void UpdateVolumeUsingTwoInstruments(IHearingInstrument lHi, IHearingInstrument rHi, bool forceSplit = false)
        {
            if (lHi.State == HearingInstrumentState.InUse && rHi.State == HearingInstrumentState.InUse)
            {
                // The compound OR never clears a split already chosen, and the trailing &&
                // forceSplit means a program, mix-in or microphone-volume difference causes a
                // split only during a forced pass.
                IsSplit |= (ProgramManager.IsInTwoDifferentProgramsOrMixIns(!IsVolumeSlider) || lHi.MicrophoneVolume != rHi.MicrophoneVolume) && forceSplit;
            }

            // The right-side letter goes on the top slider and the left-side letter on the bottom,
            // matching the side each slider shows in UpdateCommonSliderFromOneInstrument.
            TopSlider.LabelRight = new StringsIds("ProgramItemTopRightLetter");
            BottomSlider.LabelRight = new StringsIds("ProgramItemTopLeftLetter");

            if (IsSplit)
            {
                UpdateCommonSliderFromOneInstrument(lHi, rHi);
            }
            else
            {
                TopSlider.Visible = true;
                BottomSlider.Visible = true;

                // Both sides must be in use, not on a ready charger, and have program indexes
                // inside AvailableProgramDefinitions; otherwise the else branch falls back to a
                // one-instrument view.
                if (lHi.State == HearingInstrumentState.InUse && lHi.BatteryChargerState != HIBatteryChargerState.ChargerConnectedReady &&
                    rHi.State == HearingInstrumentState.InUse && rHi.BatteryChargerState != HIBatteryChargerState.ChargerConnectedReady
                    && ProgramManager.AvailableIndexLeft >= 0
                    && ProgramManager.AvailableIndexLeft < ProgramManager.AvailableProgramDefinitions.Count &&
                    ProgramManager.AvailableIndexRight >= 0 &&
                    ProgramManager.AvailableIndexRight < ProgramManager.AvailableProgramDefinitions.Count)
                {
                    var programLeft = lHi.GetProgramForIndex((ProgramIndex)ProgramManager.AvailableProgramDefinitions[ProgramManager.AvailableIndexLeft].Index);
                    var programRight = rHi.GetProgramForIndex((ProgramIndex)ProgramManager.AvailableProgramDefinitions[ProgramManager.AvailableIndexRight].Index);

                    // Last known volumes come from the programs at the manager's indexes, not from
                    // the instruments' live volumes.
                    Volume lastKnownVolume =
                            IsVolumeSlider ? programLeft.LastKnownMicrophoneVolume : programLeft.LastKnownDeviceVolume;
                    Volume lastKnownVolumeRight =
                        IsVolumeSlider ? programRight.LastKnownMicrophoneVolume : programRight.LastKnownDeviceVolume;

                    // An undefined stored volume is replaced by the instrument's default so the
                    // comparison below has a value.
                    if (lastKnownVolume.IsUndefined())
                    {
                        lastKnownVolume = IsVolumeSlider ? lHi.DefaultMicrophoneVolume : lHi.DefaultDeviceVolume;
                    }

                    if (lastKnownVolumeRight.IsUndefined())
                    {
                        lastKnownVolumeRight = IsVolumeSlider ? rHi.DefaultMicrophoneVolume : rHi.DefaultDeviceVolume;
                    }

                    if (BottomSlider == null)
                    {
                        return;
                    }

                    // Collapse is only allowed when both sides point at the same program index.
                    SplitCollapsEnabled = programLeft.Index == programRight.Index;

                    // Microphone sliders are always enabled here; device sliders need at least one
                    // side whose program has a device, is NotMixedIn and has its device connected.
                    BottomSlider.Enabled =
                        (IsVolumeSlider ||
                        programLeft.HasDeviceMixIn(lHi) && lHi.IsDeviceConnected ||
                        programRight.HasDeviceMixIn(rHi) && rHi.IsDeviceConnected);

                    TopSlider.Enabled =
                        (IsVolumeSlider ||
                        programLeft.HasDeviceMixIn(lHi) && lHi.IsDeviceConnected ||
                        programRight.HasDeviceMixIn(rHi) && rHi.IsDeviceConnected);

                    float defaultValue;

                    if (IsVolumeSlider)
                    {
                        // The surroundings label appears only when neither program uses TSG and
                        // some side has a device program or a mix-in state other than NotMixedIn.
                        if (!programLeft.TSGEnabled && !programRight.TSGEnabled &&
                            (programLeft.HasDeviceMixIn(lHi) || programRight.HasDeviceMixIn(rHi) ||
                            lHi.MixInState != HIMixInState.NotMixedIn || rHi.MixInState != HIMixInState.NotMixedIn))
                        {
                            TopSlider.LabelLeft = new StringsIds(nameof(UITestIDs.HomeSliderLabelSurroundingsVolume));
                            BottomSlider.LabelLeft = new StringsIds(nameof(UITestIDs.HomeSliderLabelSurroundingsVolume));
                        }
                        else
                        {
                            TopSlider.LabelLeft = new StringsIds();
                            BottomSlider.LabelLeft = new StringsIds();
                        }
                    }
                    else
                    {
                        // Device sliders are named from the left program only: its accessory type
                        // for streaming programs, otherwise its program name.
                        StringsIds name;

                        if (programLeft.IsStreamingProgram)
                        {
                            switch (programLeft.AccessoryType)
                            {
                                case ProgramAccessoryType.Streamer1Gen:
                                    name = new StringsIds("HomeSliderStreamer1Gen");
                                    break;
                                case ProgramAccessoryType.Streamer2Gen:
                                    name = new StringsIds("HomeSliderStreamer2Gen");
                                    break;
                                case ProgramAccessoryType.RemoteMic2Gen:
                                    name = new StringsIds("HomeSliderMic2Gen");
                                    break;
                                case ProgramAccessoryType.RemoteMic3Gen:
                                    name = new StringsIds("HomeSliderMic3Gen");
                                    break;
                                case ProgramAccessoryType.RemoteMic1Gen:
                                    name = new StringsIds("HomeSliderMic1Gen");
                                    break;
                                case ProgramAccessoryType.RemoteMic25Gen:
                                    name = new StringsIds("HomeSliderMic1Gen");
                                    break;
                                default:
                                    name = new StringsIds();
                                    break;
                            }
                        }
                        else
                        {
                            name = new StringsIds(nameof(UITestIDs.ProgramName), programLeft.Name);
                        }

                        if (!programLeft.TSGEnabled && !programRight.TSGEnabled)
                        {
                            TopSlider.LabelLeft = name;
                            BottomSlider.LabelLeft = name;
                        }
                        else
                        {
                            // If either side uses TSG the label is a single space, which
                            // UpdateCommonSliderFromOneInstrument also tests for.
                            TopSlider.LabelLeft = new StringsIds(null, " ");
                            BottomSlider.LabelLeft = new StringsIds(null, " ");
                        }
                    }

                    TopSlider.LabelsVisible = true;
                    BottomSlider.LabelsVisible = true;
                    if (IsSplit)
                    {
                        TopSlider.VisibleLeftLabel = false;
                        BottomSlider.VisibleLeftLabel = true;
                        TopSlider.VisibleRightLabel = true;
                        BottomSlider.VisibleRightLabel = true;
                    }
                    else
                    {
                        TopSlider.VisibleLeftLabel = false;
                        BottomSlider.VisibleLeftLabel = true;
                    }

                    // When a default volume was also undefined, labels are set but slider values
                    // and mute states are left as they were.
                    if (lastKnownVolumeRight.IsUndefined() || lastKnownVolume.IsUndefined())
                    {
                        return;
                    }

                    // The left program information's favorite is preferred, falling back to the
                    // right one; it supplies the default marker value.
                    Favorites.Favorite hearingDevice = ProgramManager.AvailableProgramInformationLeft == null ? ProgramManager.AvailableProgramInformationRight?.Favorite : ProgramManager.AvailableProgramInformationLeft.Favorite;
                    if (hearingDevice != null)
                    {
                        Volume leftVolume = IsVolumeSlider ? hearingDevice.MicrophoneVolumeLeft : hearingDevice.DeviceVolumeLeft;
                        Volume rightVolume = IsVolumeSlider ? hearingDevice.MicrophoneVolumeRight : hearingDevice.DeviceVolumeRight;

                        float rightValueToFloat = ConvertVolumeToFloat(rightVolume.CurrentVolume);
                        float leftValueToFloat = ConvertVolumeToFloat(leftVolume.CurrentVolume);

                        // The marker takes a value only when both favorite volumes map to the same
                        // float and neither is muted; any other case gives -1.
                        if (Math.Abs(rightValueToFloat - leftValueToFloat) < float.Epsilon)
                        {
                            if (leftVolume.Muted == rightVolume.Muted && leftVolume.Muted == false)
                            {
                                defaultValue = leftValueToFloat;
                            }
                            else
                            {
                                defaultValue = -1;
                            }
                        }
                        else
                        {
                            defaultValue = -1;
                        }
                    }
                    else
                    {
                        // Without a favorite, the right instrument's default volume supplies the
                        // marker regardless of its mute state.
                        defaultValue = ConvertVolumeToFloat((IsVolumeSlider ? rHi.DefaultMicrophoneVolume : rHi.DefaultDeviceVolume).CurrentVolume);
                    }

                    TopSlider.Slider.DefaultValues = BottomSlider.Slider.DefaultValues = new[] { defaultValue };

                    if (Enabled)
                    {
                        // The common slider shows the lower of the two volumes, e.g. left 120 and
                        // right 100 give (100 - 1) / 254 ≈ 0.39.
                        int volumeToCompare = Math.Min(lastKnownVolume.CurrentVolume,
                            lastKnownVolumeRight.CurrentVolume);

                        TopSlider.Slider.Value = BottomSlider.Slider.Value = ConvertVolumeToFloat(volumeToCompare);

                        if (lastKnownVolume.Muted == lastKnownVolumeRight.Muted)
                        {
                            TopSlider.Muted = BottomSlider.Muted = lastKnownVolumeRight.Muted;
                            // Equal mute state but different volumes, or differing TSG on a TSG
                            // slider: split now on a forced pass, or schedule a forced re-check if
                            // at least one side is unmuted.
                            if (lastKnownVolume.CurrentVolume != lastKnownVolumeRight.CurrentVolume || ((lHi.GetSelectedProgram()?.TSGEnabled != rHi.GetSelectedProgram()?.TSGEnabled) && IsTSGSlider))
                            {
                                if (forceSplit)
                                {
                                    // The recursive call sees IsSplit true and takes the per-side
                                    // path, so it runs once and returns.
                                    IsSplit = true;
                                    UpdateVolumeUsingTwoInstruments(lHi, rHi);
                                    return;
                                }
                                else if (!lastKnownVolume.Muted || !lastKnownVolumeRight.Muted)
                                {
                                    ScheduleVolumeDifferent();
                                }
                            }
                        }
                        else
                        {
                            // Different mute states: split on a forced pass; otherwise schedule a
                            // re-check and show the common slider unmuted meanwhile.
                            if (forceSplit)
                            {
                                IsSplit = true;
                                UpdateVolumeUsingTwoInstruments(lHi, rHi);
                                return;
                            }
                            ScheduleVolumeDifferent();

                                TopSlider.Muted = BottomSlider.Muted = false;
                        }
                    }
                }
                else
                {
                    // Fallback when the two-instrument checks fail: prefer an in-use side with no
                    // charger, shown on both slots; otherwise the right instrument is passed as
                    // the left argument and the left as the right.
                    if (lHi.State == HearingInstrumentState.InUse && lHi.BatteryChargerState == HIBatteryChargerState.NoCharger)
                    {
                        UpdateCommonSliderFromOneInstrument(lHi, lHi);
                    }
                    else if (rHi.State == HearingInstrumentState.InUse && rHi.BatteryChargerState == HIBatteryChargerState.NoCharger)
                    {
                        UpdateCommonSliderFromOneInstrument(rHi, rHi);
                    }
                    else
                    {
                        UpdateCommonSliderFromOneInstrument(rHi, lHi);
                    }
                }
            }
        }

        /// <summary>
        /// Debounces forced adjustments: each call moves the deadline to three seconds from now,
        /// and only a call made while nothing is pending starts the wait. Example: calls at 0 s and
        /// 2 s give a single AdjustVolumes(true) at about 5 s, because after the first 3 s delay
        /// the loop finds 2 s left and waits again.
        /// </summary>
        private async void ScheduleVolumeDifferent()
        {
            shouldInvokeAdjustVolumeAt = DateTime.Now.Add(TimeSpan.FromSeconds(3));

            if (!willInvokeAdjustVolume)
            {
                willInvokeAdjustVolume = true;

                double delay;
                while ((delay = shouldInvokeAdjustVolumeAt.Subtract(DateTime.Now).TotalMilliseconds) > 0)
                {
                    await Task.Delay((int)delay);
                }

                // The flag is cleared before AdjustVolumes(true) so that a request made during
                // that pass starts a new wait instead of being dropped.
                willInvokeAdjustVolume = false;
                AdjustVolumes(true);
            }
        }

        /// <summary>
        /// Resolves the program the manager has chosen for this instrument's side: the instrument's
        /// own selection if the index has no program information, the instrument's program at that
        /// index if it is available, otherwise the manager's copy from the instrument.
        /// </summary>
        public IProgram GetSelectedProgram(IHearingInstrument hi)
        {
            int index = hi.Side == HearingInstrumentSide.Left ? ProgramManager.AvailableIndexLeft : ProgramManager.AvailableIndexRight;
            ProgramInformation program = ProgramManager.GetProgramInformationForIndex(index);

            return program == null
                ? hi.GetSelectedProgram()
                : hi.GetProgramForIndex((ProgramIndex)program.Index).IsAvailable
                    ? hi.GetProgramForIndex((ProgramIndex)program.Index)
                    : ProgramManager.GetProgramFromHI((ProgramIndex)program.Index);
        }

        /// <summary>
        /// Microphone sliders get the surroundings label when the program has a device and the
        /// instrument is NotMixedIn, or the instrument is in any other mix-in state; otherwise an
        /// empty label. Device sliders get the program name, a single space for TSG programs, or an
        /// accessory name for streaming programs, which overrides the TSG space.
        /// </summary>
        private StringsIds GetSliderName(IHearingInstrument hi)
        {
            IProgram program = GetSelectedProgram(hi);

            if (IsVolumeSlider)
            {
                StringsIds name = new StringsIds();

                if (program.HasDeviceMixIn(hi) || hi.MixInState != HIMixInState.NotMixedIn)
                {
                    name = new StringsIds(nameof(UITestIDs.HomeSliderLabelSurroundingsVolume));
                }

                return name;
            }

            StringsIds labelText = new StringsIds(null, program.TSGEnabled ? " " : program.Name);

            if (program.IsStreamingProgram)
            {
                switch (program.AccessoryType)
                {
                    case ProgramAccessoryType.Streamer1Gen:
                        labelText = new StringsIds( nameof(UITestIDs.HomeSliderStreamer1Gen));
                        break;
                    case ProgramAccessoryType.Streamer2Gen:
                        labelText = new StringsIds( nameof(UITestIDs.HomeSliderStreamer2Gen));
                        break;
                    case ProgramAccessoryType.RemoteMic2Gen:
                        labelText = new StringsIds( nameof(UITestIDs.HomeSliderMic2Gen));
                        break;
                    case ProgramAccessoryType.RemoteMic3Gen:
                        labelText = new StringsIds( nameof(UITestIDs.HomeSliderMic3Gen));
                        break;
                    case ProgramAccessoryType.RemoteMic1Gen:
                        labelText = new StringsIds( nameof(UITestIDs.HomeSliderMic1Gen));
                        break;
                    case ProgramAccessoryType.RemoteMic25Gen:
                        labelText = new StringsIds( nameof(UITestIDs.HomeSliderMic1Gen));
                        break;
                    default:
                        labelText = new StringsIds();
                        break;
                }
            }
            return labelText;
        }

        /// <summary>
        /// Shows each side on its own slider, left on BottomSlider and right on TopSlider; passing
        /// the same instrument twice gives a single-instrument view. Both sliders share one enabled
        /// state that needs both arguments in use, neither on a ready charger, and for device
        /// sliders both devices connected.
        /// </summary>
        private void UpdateCommonSliderFromOneInstrument(IHearingInstrument lHi, IHearingInstrument rHi)
        {
            var sliderLeft = BottomSlider;
            var sliderRight = TopSlider;

            sliderRight.Enabled = sliderLeft.Enabled =
                lHi.BatteryChargerState != HIBatteryChargerState.ChargerConnectedReady && rHi.BatteryChargerState != HIBatteryChargerState.ChargerConnectedReady &&
                lHi.State == HearingInstrumentState.InUse &&
                (IsVolumeSlider || lHi.IsDeviceConnected) &&
                rHi.State == HearingInstrumentState.InUse &&
                (IsVolumeSlider || rHi.IsDeviceConnected);

            if (ProgramManager.AvailableIndexLeft >= 0 && ProgramManager.AvailableIndexLeft < ProgramManager.AvailableProgramDefinitions.Count && ProgramManager.AvailableIndexRight >= 0 && ProgramManager.AvailableIndexRight < ProgramManager.AvailableProgramDefinitions.Count)
            {
                var programLeft = lHi.GetProgramForIndex((ProgramIndex)ProgramManager.AvailableProgramDefinitions[ProgramManager.AvailableIndexLeft].Index);
                var programRight = rHi.GetProgramForIndex((ProgramIndex)ProgramManager.AvailableProgramDefinitions[ProgramManager.AvailableIndexRight].Index);

                // Microphone sliders read live microphone volumes; a muted device slider reads the
                // program's last known device volume instead of the live one.
                Volume volumeLeft = IsVolumeSlider ?
                                      lHi.MicrophoneVolume :
                                      sliderLeft.Muted ?
                                      programLeft.LastKnownDeviceVolume :
                                      lHi.DeviceVolume;
                Volume volumeRight = IsVolumeSlider ?
                                       rHi.MicrophoneVolume :
                                       sliderRight.Muted ?
                                       programRight.LastKnownDeviceVolume :
                                       rHi.DeviceVolume;

                var leftVisibility = false;
                var rightVisibility = false;

                // A side gets values only for microphone sliders or when its program has a device
                // and the instrument is NotMixedIn; otherwise its hide flag is set.
                if (IsVolumeSlider || (programLeft.HasDeviceMixIn(lHi)))
                {
                    Volume lastProgramVolume = ProgramManager.AvailableProgramInformationLeft?.Favorite != null
                        ? (IsVolumeSlider ? ProgramManager.AvailableProgramInformationLeft.Favorite.MicrophoneVolumeLeft : ProgramManager.AvailableProgramInformationLeft.Favorite.DeviceVolumeLeft)
                        : (IsVolumeSlider ? lHi.DefaultMicrophoneVolume : lHi.DefaultDeviceVolume);

                    var defaultValue = lastProgramVolume.Muted ? -1f : ConvertVolumeToFloat(lastProgramVolume.CurrentVolume);

                    sliderLeft.Visible = true;
                    // The left default is written to both sliders; the right branch then
                    // overwrites the top slider's default when it runs.
                    sliderRight.Slider.DefaultValues = sliderLeft.Slider.DefaultValues = new[] { defaultValue };

                    sliderLeft.Slider.Value = ConvertVolumeToFloat(volumeLeft.CurrentVolume);
                    sliderLeft.Muted = volumeLeft.Muted;
                }
                else
                {
                    leftVisibility = true;
                }

                if (IsVolumeSlider || (programRight.HasDeviceMixIn(rHi)))
                {
                    Volume lastProgramVolume = ProgramManager.AvailableProgramInformationRight?.Favorite != null
                        ? (IsVolumeSlider ? ProgramManager.AvailableProgramInformationRight.Favorite.MicrophoneVolumeRight : ProgramManager.AvailableProgramInformationRight.Favorite.DeviceVolumeRight)
                        : (IsVolumeSlider ? rHi.DefaultMicrophoneVolume : rHi.DefaultDeviceVolume);

                    var defaultValue = lastProgramVolume.Muted ? -1f : ConvertVolumeToFloat(lastProgramVolume.CurrentVolume);

                    sliderRight.Visible = true;

                    sliderRight.Slider.DefaultValues = new[] { defaultValue };
                    sliderRight.Slider.Value = ConvertVolumeToFloat(volumeRight.CurrentVolume);
                    sliderRight.Muted = volumeRight.Muted;
                }
                else
                {
                    rightVisibility = true;
                }

                // A slider is hidden only when exactly one side is flagged; if both are flagged,
                // visibility is left as it was.
                if (leftVisibility != rightVisibility)
                {
                    sliderLeft.Visible &= !leftVisibility;
                    sliderRight.Visible &= !rightVisibility;
                }

                Enabled = true;

                // Different programs or mix-ins: the split icon hides, collapse is disabled, and
                // each slider is labelled for its own side.
                if (ProgramManager.IsInTwoDifferentProgramsOrMixIns(!IsVolumeSlider))
                {
                    SplitIconVisible = false;
                    SplitCollapsEnabled = false;

                    if (IsVolumeSlider)
                    {
                        IProgram rightSelectedProgram = GetSelectedProgram(rHi);
                        // A selected program with an EarBTMic5Gen, 6Gen or 7Gen accessory is
                        // labelled surroundings instead of by program name; when both sides have
                        // one, the left label is emptied.
                        bool rightEarBTMic = rightSelectedProgram.AccessoryType == ProgramAccessoryType.EarBTMic5Gen || rightSelectedProgram.AccessoryType == ProgramAccessoryType.EarBTMic6Gen || rightSelectedProgram.AccessoryType == ProgramAccessoryType.EarBTMic7Gen;

                        IProgram leftSelectedProgram = GetSelectedProgram(lHi);
                        bool leftEarBTMic = leftSelectedProgram.AccessoryType == ProgramAccessoryType.EarBTMic5Gen || leftSelectedProgram.AccessoryType == ProgramAccessoryType.EarBTMic6Gen || leftSelectedProgram.AccessoryType == ProgramAccessoryType.EarBTMic7Gen;

                        bool rightEarBTMicAndLeftRemoteMic = rightEarBTMic && leftEarBTMic;

                        sliderRight.LabelLeft = rHi.MixInState == HIMixInState.NotMixedIn && !rightEarBTMic ? new StringsIds(nameof(UITestIDs.ProgramName), rightSelectedProgram.Name) : new StringsIds(nameof(UITestIDs.HomeSliderLabelSurroundingsVolume));

                        sliderLeft.LabelLeft = rightEarBTMicAndLeftRemoteMic ? new StringsIds() : lHi.MixInState == HIMixInState.NotMixedIn && !leftEarBTMic ? new StringsIds(nameof(UITestIDs.ProgramName), leftSelectedProgram.Name) : new StringsIds(nameof(UITestIDs.HomeSliderLabelSurroundingsVolume));
                    }
                    else
                    {
                        sliderRight.LabelLeft = GetSliderName(rHi);
                        sliderLeft.LabelLeft = GetSliderName(lHi);
                    }
                }
                else
                {
                    SplitIconVisible = true;
                    // Collapse is possible only when both sides were treated alike, either both
                    // shown or both flagged.
                    SplitCollapsEnabled = leftVisibility == rightVisibility;

                    if (IsSplit)
                    {
                        if (IsVolumeSlider)
                        {
                            var notMixedInLeft = lHi.MixInState == HIMixInState.NotMixedIn;
                            var notMixedInRight = rHi.MixInState == HIMixInState.NotMixedIn;
                            var mixedInRight = !notMixedInRight;

                            sliderRight.LabelLeft = notMixedInRight ? GetSliderName(rHi) : new StringsIds(nameof(UITestIDs.HomeSliderLabelSurroundingsVolume));

                             sliderLeft.LabelLeft = notMixedInLeft || mixedInRight ? new StringsIds() : new StringsIds(nameof(UITestIDs.HomeSliderLabelSurroundingsVolume));
                        }
                        else
                        {
                            sliderRight.LabelLeft = GetSliderName(rHi);
                            sliderLeft.LabelLeft = new StringsIds();
                        }
                    }
                    else
                    {
                        // Collapsed view: the bottom slider carries the label, taken from the
                        // right instrument; if that is the TSG single space and the left side is
                        // not NotMixedIn, the top slider shows the surroundings label.
                        sliderRight.LabelLeft = new StringsIds();
                        sliderLeft.LabelLeft = GetSelectedProgram(rHi).TSGEnabled ? new StringsIds(null, " ") : GetSliderName(rHi);

                        if (sliderLeft.LabelLeft.Text == " " && lHi.MixInState != HIMixInState.NotMixedIn)
                        {
                            sliderRight.LabelLeft = new StringsIds(nameof(UITestIDs.HomeSliderLabelSurroundingsVolume));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A single in-use instrument fills both slots; SplitCollapsEnabled stays true only when
        /// split, and AdjustVolumes clears IsSplit before calling this, so there it ends false.
        /// </summary>
        private void UpdateVolumeUsingOneInstrument(IHearingInstrument hi)
        {
            UpdateCommonSliderFromOneInstrument(hi, hi);

            SplitCollapsEnabled &= IsSplit;
        }

        /// <summary>
        /// Maps an integer volume to the slider range: 0 gives -1, 1 gives 0, 128 gives 127 / 254 =
        /// 0.5, 255 gives 1, and values outside are clamped, e.g. -5 gives 0 and 300 gives 1.
        /// </summary>
        float ConvertVolumeToFloat(int volume)
        {
            return volume == 0 ? -1 : Math.Max(0F, Math.Min(1.0F, (volume - 1) / 254.0f));
        }

        /// <summary>
        /// A new program selection refreshes now and also queues a forced re-check three seconds
        /// later.
        /// </summary>
        internal override void ProgramSelectionChanged(object source, EventArgs args)
        {
            base.ProgramSelectionChanged(source, args);

            AdjustVolumes();
            ScheduleVolumeDifferent();
        }

        /// <summary>
        /// A selection made on the instrument only queues the forced re-check, with no immediate
        /// refresh here.
        /// </summary>
        internal override void SelectedProgramChangedFromHI(IHearingInstrument hearingInstrument)
        {
            base.SelectedProgramChangedFromHI(hearingInstrument);

            ScheduleVolumeDifferent();
        }

        /// <summary>
        /// Connectivity, charging, microphone volume and program-list changes all refresh at once
        /// without forcing a split.
        /// </summary>
        internal override void ConnectivityChanged(IHearingInstrument hearingInstrument)
        {
            base.ConnectivityChanged(hearingInstrument);
            AdjustVolumes();
        }

        internal override void BatteryChargingStateChanged(IHearingInstrument instrument)
        {
            base.BatteryChargingStateChanged(instrument);
            AdjustVolumes();
        }

        internal override void MicrophoneVolumeChanged(IHearingInstrument hearingInstrument)
        {
            base.MicrophoneVolumeChanged(hearingInstrument);
            AdjustVolumes();
        }

        internal override void AvailableProgramCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            base.AvailableProgramCollectionChanged(sender, e);
            AdjustVolumes();
        }

        private MuteSliderViewModel bottomSlider;
        private bool splitIconVisible;
        private string splitIcon;
        private string collapseIcon;
        private GNColor splitTint;
        private GNColor collapseTint;
        private bool splitCollapsEnabled;
        private bool split;
        private IMvxCommand collapseSplitCommand;
        /// <summary>
        /// True while ScheduleVolumeDifferent is waiting, so further calls only move the deadline.
        /// </summary>
        private bool willInvokeAdjustVolume;
        /// <summary>
        /// When the pending forced adjustment should run; every schedule request pushes it three
        /// seconds out.
        /// </summary>
        private DateTime shouldInvokeAdjustVolumeAt;
    }
}
