/*
 * Backs the fine-tuning screen for a pair of hearing instruments. It builds the gain,
 * sound-enhancer and tinnitus child view models, a two-tab selector and a footer with a reset
 * button and an add-or-save-favorite button, then copies hearing-system state into them.
 * UpdateModels is the central refresh: it runs at construction and again on connectivity changes,
 * program selection changes and gain notifications, while feature-value notifications refresh only
 * the sound-enhancer and tinnitus parts. User edits flow back through SetGainInfo and
 * SetSEFeature, which write to each fitted side inside DelayHearingUpdates and then re-evaluate
 * the reset button. Toasts clear themselves after two seconds unless a newer toast has replaced
 * them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using Gandalf.Classes;
using Gandalf.Favorites;
using Gandalf.Home;
using Gandalf.Home.SmartAdjust;
using Gandalf.Managers.VolumeManager;
using Model;
using Gandalf.Commands;
using Gandalf.ViewModels.Common;
using CyveZo.App.Tracking;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels.Common.Factories;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.ViewModels
{
    public class FineTuningViewModel : HIConnectedViewModel
    {
        /// <summary>
        /// Together with MinGain this bounds the gain steps shown while a slider moves;
        /// SetGainChanging maps a 0..1 slider value onto -6..6.
        /// </summary>
        public const int MaxGain = 6;
        public const int MinGain = -6;

        public FooterViewModel FooterViewModel { get; private set; }
        public SEViewModel SoundEnhancer { get; private set; }
        public GainViewModel GainViewModel { get; private set; }
        public TSGViewModel TinnitusViewModel { get; private set; }
        public SegmentedViewModel TabPanel { get; private set; }
        public IMvxCommand CloseFineTuneCommand { get; private set; }

        private MvxCommand resetButton;
        private MvxCommand saveOrAddFavoriteButton;
        private CanAddFavoriteCommand canAddFavorite;

        /// <summary>
        /// Setting an empty StringsIds is how ToastIt hides the toast again; unlike ShowGainTV,
        /// every assignment raises a notification, even when the value is unchanged.
        /// </summary>
        public StringsIds Toast
        {
            get { return toast; }
            set
            {
                toast = value;
                RaisePropertyChanged("Toast");
            }
        }

        public string GainTV
        {
            get { return gainTV; }
            set
            {
                gainTV = value;
                RaisePropertyChanged(() => GainTV);
            }
        }

        /// <summary>
        /// Raises a notification only when the value actually changes, so repeated writes during a
        /// slider drag cause no extra UI updates.
        /// </summary>
        public bool ShowGainTV
        {
            get { return showGainTV; }
            set
            {
                if (showGainTV != value)
                {
                    showGainTV = value;
                    RaisePropertyChanged(() => ShowGainTV);
                }
            }
        }

        public bool ShowTinnitusMenu
        {
            get { return showTinnitusMenu; }
            set
            {
                if (showTinnitusMenu != value)
                {
                    showTinnitusMenu = value;
                    RaisePropertyChanged(() => ShowTinnitusMenu);
                }
            }
        }

        public string CurrentProgramName
        {
            get { return currentProgramName; }
            set
            {
                currentProgramName = value;
                RaisePropertyChanged(() => CurrentProgramName);
            }
        }

        public HeaderViewModel HeaderViewModel
        {
            get { return header; }
            set { SetProperty(ref header, value); }
        }

        public GainInfo CurrentGainInfo
        {
            get { return currentGainInfo; }
            set
            {
                currentGainInfo = value;
                RaisePropertyChanged(() => CurrentGainInfo);
            }
        }
        public FontStyle TitleFontStyle { get; set; } = SharedThemeManager.DarkTheme.FontStyles.Title;
        #region Support

        private string gainTV;
        private bool showGainTV;
        private bool showTinnitusMenu;
        private string currentProgramName;
        private HeaderViewModel header;
        private StringsIds toast = new StringsIds();
        private GainInfo currentGainInfo;

        #endregion

        #region Smart manager
        private ISmartAdjustmentManager smartManager;
        #endregion

        #region Favorites
        private readonly IFavoriteExecuter favoriteExecuter;
        #endregion

        /// <summary>
        /// Generation counter for ToastIt; only the most recent toast may clear itself.
        /// </summary>
        private int id;

        public FineTuningViewModel(
            IVolumeManager volumeManager,
            ISmartAdjustmentManager smartManager,
            IFavoriteExecuter favoriteExecuter,
            ITracker tracker
        ) : base(volumeManager)
        {
            this.smartManager = smartManager;
            this.favoriteExecuter = favoriteExecuter;
            // Forces the dark theme before the child view models and toolbar buttons read colors
            // and font styles from it.
            SharedThemeManager.Theme = SharedThemeManager.DarkTheme;
            SoundEnhancer = new SEViewModel(this);
            TinnitusViewModel = new TSGViewModel(this, tracker);
            GainViewModel = new GainViewModel(this, Tracker);
            // The header starts with an empty title; UpdateProgramName fills it in during the
            // UpdateModels call at the end of the constructor.
            HeaderViewModel = HeaderViewModelFactory.CreateHeader(new StringsIds(), ColorStyles.Dark).AddCloseButton(this);

            TabPanel = new SegmentedViewModel(new[] {
                new SegmentViewModel
                {
                    Title = new StringsIds("FineTuneSwitchButtonTitleFinetune")
                },
                new SegmentViewModel
                {
                    Title = new StringsIds("FineTuneSwitchButtonTitleTinnitusManager")
                }
            }) { BackColor = GNColor.Empty };

            // Records one access when the screen opens; the handler below records another access
            // each time the user switches back to the first tab, index 0, which is the fine-tune
            // tab.
            Tracker.SoundEnhancerEvent().Accessed(ProgramManager.GetCurrentSelectedEnvironmentID(), (uint)ProgramManager.GetCurrentSelectedProgramIndex().Value, ProgramManager.IsInFavorite);
            TabPanel.SelectedIndexChanged += (sender, e) =>
            {
                if ((sender as SegmentedViewModel).SelectedIndex == 0)
                    Tracker.SoundEnhancerEvent().Accessed(ProgramManager.GetCurrentSelectedEnvironmentID(), (uint)ProgramManager.GetCurrentSelectedProgramIndex().Value, ProgramManager.IsInFavorite);
            };

            CloseFineTuneCommand = new MvxCommand(
                () => base.Close(this)
            );

            // Order matters: UpdateModels writes to FooterViewModel.ButtonList and calls the child
            // view models, so the footer must already exist.
            BuildPageViewModels();
            UpdateModels();
        }

        /// <summary>
        /// Icon NormalColor has Alpha 0, so the icon gets no color of its own. The button's state
        /// colors come from the dark theme, and Enabled starts true.
        /// </summary>
        private ToolbarButtonViewModel CreateToolbarButton(string icon, StringsIds title, IMvxCommand execute)
        {
            return new ToolbarButtonViewModel()
            {
                Icon = new IconViewModel()
                {
                    IconName = icon,
                    NormalColor = new GNColor
                    {
                        Alpha = 0
                    }
                },
                Label = new LabelViewModel()
                {
                    Text = title,
                    FontStyle = SharedThemeManager.DarkTheme.FontStyles.Button1
                },
                NormalColor = SharedThemeManager.DarkTheme.Element,
                DisabledColor = SharedThemeManager.DarkTheme.SliderTrack,
                PressedColor = SharedThemeManager.DarkTheme.ElementContrast,
                DisabledSelectedColor = SharedThemeManager.DarkTheme.SliderTrack,
                Enabled = true,
                Click = execute
            };
        }

        /// <summary>
        /// Adds the reset button first and the favorite button second; UpdateModels and the rest of
        /// the class address them as ButtonList[0] and ButtonList[1], so changing this order breaks
        /// those lookups.
        /// </summary>
        private void BuildPageViewModels()
        {
            // fromOverview is false here; CanAddOrSaveFavorite and AddOrSaveFavorite both delegate
            // to this command.
            canAddFavorite = new CanAddFavoriteCommand(Mvx.GetSingleton<FavoriteManager>(), fromOverview: false);

            FooterViewModel = FooterViewModelFactory.CreateFooter(ColorStyles.Dark)
                .AddButtonNoColorStyle(
                    CreateToolbarButton("icon_reset_s", new StringsIds("FineTuneButtonReset"),
                        resetButton = new MvxCommand(ResetProgram, CanReset))
                ).AddButtonNoColorStyle(
                    CreateToolbarButton("icon_plus_s", new StringsIds("FineTuneButtonAddAFavorite"),
                        saveOrAddFavoriteButton = new MvxCommand(AddOrSaveFavorite, CanAddOrSaveFavorite))
                );

            // In MvvmCross this lets CanExecuteChanged be raised on the calling thread instead of
            // being forced onto the UI thread. Hearing-system callbacks call
            // RaiseCanExecuteChanged often.
            resetButton.ShouldAlwaysRaiseCECOnUserInterfaceThread = false;
            saveOrAddFavoriteButton.ShouldAlwaysRaiseCECOnUserInterfaceThread = false;
        }

        /// <summary>
        /// False while the paired instrument is running a satisfy operation; otherwise true only if
        /// at least one instrument is connected.
        /// </summary>
        public bool GainEnabled
        {
            get
            {
                var best = HearingSystem.GetPairedHearingInstrument();
                return !best.OngoingSatisfy && HearingSystem.AnyConnectedHearingInstruments();
            }
        }

        public GainInfo UpdateGainView
        {
            get
            {
                IHearingInstrument bestAvailableHI = HearingSystem.GetHearingInstrumentWithBestAvailableState();
                return bestAvailableHI.GainInfo;
            }
        }

        /// <summary>
        /// The gain type is ignored; only the label text is derived. Math.Round rounds midpoints to
        /// even, so 0.5 gives round(6) - 6 = "0", 1 gives "6", 0 gives "-6", and 0.125 gives
        /// round(1.5) = 2, so "-4".
        /// </summary>
        public void SetGainChanging(GainType gaintype, float value)
        {
            ShowGainTV = true;
            GainTV = ((int)Math.Round(value * (MaxGain - MinGain)) - MaxGain).ToString();
        }

        internal override void ConnectivityChanged(IHearingInstrument hearingInstrument)
        {
            UpdateModels();
        }

        internal override void ProgramSelectionChanged(object source, EventArgs args)
        {
            UpdateModels();
        }

        #region Update visual state depending on model and state

        /// <summary>
        /// Refreshes the name, gains, sound enhancer and tinnitus tab, then relabels the second
        /// footer button. With a favorite active it becomes Save with a check icon; otherwise it
        /// becomes Add a favorite with a plus icon. The reset button is always re-enabled here; its
        /// command's CanReset still decides whether it can run.
        /// </summary>
        private void UpdateModels()
        {
            UpdateProgramName();
            UpdateGains();
            UpdateSE();
            UpdateTSG();

            FooterViewModel.ButtonList[0].Enabled = true;

            if (ProgramManager.Favorite != null)
            {
                FooterViewModel.ButtonList[1].Label.Text = new StringsIds("FavoriteDetailsButtonSave");
                FooterViewModel.ButtonList[1].Icon.IconName = "icon_check_s";
            }
            else
            {
                FooterViewModel.ButtonList[1].Label.Text = new StringsIds("FineTuneButtonAddAFavorite");
                FooterViewModel.ButtonList[1].Icon.IconName = "icon_plus_s";
            }
        }

        private void UpdateProgramName()
        {
            CurrentProgramName = ProgramManager.ProgramName;
            HeaderViewModel.Title.Text = new StringsIds(UITestIDs.CurrentProgramName, CurrentProgramName);
        }

        /// <summary>
        /// Starts from the value returned by Clone on the best-available instrument's gain, so the
        /// comparisons below do not write into that instrument's GainInfo. When no instrument is
        /// charging, each band is lowered to the minimum across the other connected instruments.
        /// For example, left Bass 3 and right Bass 1 give Bass 1. While any instrument charges, the
        /// best instrument's values are used unchanged.
        /// </summary>
        private GainInfo GetSmallestGain()
        {
            var platformHI = HearingSystem.GetHearingInstrumentWithBestAvailableState();
            var result = platformHI.GainInfo.Clone();

            //if not charging
            if (!HearingSystem.IsAnyHIsCharging()) 
            {
                //find smallest gains
                foreach (IHearingInstrument hi in HearingSystem.GetConnectedHearingInstruments())
                {
                    if (hi != platformHI)
                    {
                        var gain = hi.GainInfo;
                        result.Bass = Math.Min(result.Bass, gain.Bass);
                        result.Middle = Math.Min(result.Middle, gain.Middle);
                        result.Treble = Math.Min(result.Treble, gain.Treble);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A satisfy operation on any connected instrument shows the progress indicator and
        /// disables the sliders. Otherwise the sliders are enabled only if some instrument is
        /// connected. Thumb colors follow Enabled so disabled sliders look like the track.
        /// </summary>
        private void UpdateGains()
        {
            var bestAvailableState = HearingSystem.GetConnectedHearingInstruments().Any(delegate (IHearingInstrument best){ return best.OngoingSatisfy; });

            GainViewModel.ModelGainInfo = GetSmallestGain();
            GainViewModel.SatifyInProgressVisible = bestAvailableState;

            if (GainViewModel.SatifyInProgressVisible)
                GainViewModel.Enabled = false; 
            else 
                GainViewModel.Enabled =  HearingSystem.AnyConnectedHearingInstruments() ;
           
            foreach (var vm in GainViewModel.BassMiddleTrebleSliders) {
                vm.Slider.ThumbColor = GainViewModel.Enabled ? SharedThemeManager.DarkTheme.ElementContrast : SharedThemeManager.DarkTheme.SliderTrack;        
            }
        }

        private void UpdateSE()
        {
            SoundEnhancer.Update(HearingSystem, ProgramManager, ChargingManager);
        }

        /// <summary>
        /// Shows the tab selector only when a tinnitus-manager feature is enabled. Otherwise it
        /// forces tab 0 before hiding the selector, so the hidden tinnitus tab cannot stay
        /// selected.
        /// </summary>
        private void UpdateTSG()
        {
            if (HearingSystem.AnyEnabledHighLevelTinnitusManagerFeaturesForStdFeaturesPrograms())
            {
                TinnitusViewModel.ReflectUI(HearingSystem);
                TabPanel.Visible = true;
            }
            else
            {
                TabPanel.SelectedIndex = 0;
                TabPanel.Visible = false;
            }
        }

        #endregion

        // set gain to both sides 
        // this is being called when Gan changes. The gain slider 
        // was manipulated
        public void SetGainInfo(GainInfo info)
        {
            // Each side is written only if it is fitted; gain additionally requires the instrument
            // to be out of the charger, which SetSEFeature does not check. Sides that do not
            // qualify keep their old values.
            DelayHearingUpdates(() => {
                var leftHI = HearingSystem.HILeft;
                var rightHI = HearingSystem.HIRight;
                if (leftHI.State == HearingInstrumentState.Fitted && leftHI.BatteryChargerState == HIBatteryChargerState.NotInCharger)
                    leftHI.GainInfo = info;

                if (rightHI.State == HearingInstrumentState.Fitted && rightHI.BatteryChargerState == HIBatteryChargerState.NotInCharger)
                    rightHI.GainInfo = info;

                // Gain edits change whether the program differs from its fitted or favorite
                // values, so CanReset is re-queried.
                resetButton.RaiseCanExecuteChanged();
            });
        }

        // set SE write to both sides
        public void SetSEFeature(string feature, string value)
        {
            DelayHearingUpdates(() => {
                var leftHI = HearingSystem.HILeft;
                var rightHI = HearingSystem.HIRight;

                if (leftHI.State == HearingInstrumentState.Fitted)
                    leftHI.GetSelectedProgram().SetCurrentFeatureValueForFeatureWithName(feature, value);

                if (rightHI.State == HearingInstrumentState.Fitted)
                    rightHI.GetSelectedProgram().SetCurrentFeatureValueForFeatureWithName(feature, value);

                resetButton.RaiseCanExecuteChanged();
            });
        }

        // reset both sides
        public void ResetProgram()
        {
            // Inside a favorite, reset means reapplying the stored favorite; in a standard
            // program, each connected instrument returns to its fitted values. In the standard
            // case the toast appears only if at least one instrument was connected, but the
            // tracking event is sent in every case.
            DelayHearingUpdates(() => {
                if (ProgramManager.IsInFavorite)
                {
                    // we're in a favourite, reset to favourite
                    this.favoriteExecuter.ApplyFavorite(ProgramManager.Favorite);
                    this.ToastIt(new StringsIds("FineTuneToastReset"));
                }
                else
                {
                    // we're in a standard program, reset to fitted
                    foreach (IHearingInstrument hi in HearingSystem.GetConnectedHearingInstruments())
                        hi.ResetSelectedProgramToFittedValues();

                    if (HearingSystem.GetConnectedHearingInstruments().Count > 0)
                        ToastIt(new StringsIds("FineTuneToastReset"));
                }

                Tracker.SoundEnhancerEvent().Reset(1, 1, ProgramManager.IsInFavorite);
            });
        }

        /// <summary>
        /// Looks up smart adjustments by the best-available instrument's selected program index. If
        /// a smart button is active, it optionally toasts its localized name and tracks the
        /// deactivation, then clears the selection. When nothing is selected, only the reset button
        /// is refreshed.
        /// </summary>
        private void ClearSmartButtons(bool notify = true)
        {
            IHearingInstrument best = HearingSystem.GetHearingInstrumentWithBestAvailableState();

            SmartAdjustments smart = smartManager.GetAdjustmentFromEnvironment((int)best.GetSelectedProgram().Index);

            if (smart.SelectedDefinition != null)
            {
                if (notify)
                {
                    ToastIt(
                        new StringsIds("FineTuneToastSmartButtonDeselected").Format(
                            Resources.Strings.ResourceManager.GetString(
                                smart.SelectedDefinition.Key,
                                Resources.Strings.Culture
                            )
                        )
                    );
                    Tracker.QuickButtonEvent().Selected(smart.SelectedDefinition.EnvironmentId, (int)this.ProgramManager.GetCurrentSelectedProgramIndex().Value, smart.SelectedDefinition.Id, "Deactivated", "SmartPhone");
                }
                smart.SelectedDefinition = null;
            }

            resetButton.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns false whenever no instrument is connected. Inside a favorite, reset is possible
        /// only after the settings differ from that favorite; otherwise it is possible once the
        /// best-available instrument's selected program has left its fitted values.
        /// </summary>
        public bool CanReset()
        {
            if (!ProgramManager.IsHIsConnected)
            {
                return false;
            }
            if (ProgramManager.IsInFavorite)
            {
                return ProgramManager.HasHIChangedFromFavorite();
            }
            return !HearingSystem.GetHearingInstrumentWithBestAvailableState().IsSelectedProgramAtFittedValues();
        }

        /// <summary>
        /// With a favorite active this is a save. It runs only if the command allows it, and then
        /// refreshes the labels, both button states and a confirmation toast. Without a favorite
        /// the add command is executed directly, and nothing is refreshed here.
        /// </summary>
        public void AddOrSaveFavorite()
        {
            if (ProgramManager.IsInFavorite)
            {
                if (canAddFavorite.CanExecute())
                {
                    canAddFavorite.Execute();
                    UpdateModels();
                    saveOrAddFavoriteButton.RaiseCanExecuteChanged();
                    resetButton.RaiseCanExecuteChanged();
                    ToastIt(new StringsIds(UITestIDs.ToastFavoriteSave, ProgramManager.ProgramName+" was updated with the current settings"));
                }
            }
            else
            {
                canAddFavorite.Execute();
            }
        }

        public bool CanAddOrSaveFavorite()
        {
            return canAddFavorite.CanExecute();
        }

        /// <summary>
        /// async void, so callers do not wait. Each call takes a new generation number; after 2000
        /// ms it clears the toast only if no later call has run. For example, toast A at 0 s and B
        /// at 1.5 s: A's timer finds a newer id and leaves B visible, and B clears at 3.5 s.
        /// </summary>
        private async void ToastIt(StringsIds message)
        {
            id += 1;
            var i = id;
            this.Toast = message;
            await Task.Delay(2000);
            if (i == id)
            {
                this.Toast = new StringsIds();
            }
        }

        /// <summary>
        /// Gain changes from an instrument trigger a full UpdateModels; feature-value changes
        /// refresh only the sound-enhancer and tinnitus views. Both footer commands are
        /// re-evaluated after every notification, including ones from other senders.
        /// </summary>
        internal override void HearingSystemPropertyListener(object sender, PropertyChangedEventArgs pce)
        {
            base.HearingSystemPropertyListener(sender, pce);

            if (sender is IHearingInstrument)
            {
                if (pce.PropertyName == "GainInfo")
                {
                    UpdateModels();
                }
                if (pce.PropertyName == "CurrentFeatureValuesChanged")
                {
                    UpdateSE();
                    UpdateTSG();
                }
            }
            resetButton.RaiseCanExecuteChanged();
            saveOrAddFavoriteButton.RaiseCanExecuteChanged();
        }
    }
}
