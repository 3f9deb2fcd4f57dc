/*
 * Drives the home screen. The constructor builds the child view models through the Mvx container,
 * registers this instance as the HomeViewModel singleton, and subscribes to hearing-system,
 * receiver-status and program-change events, which Dispose detaches. Nudging takes most of the
 * code: SetNudgeMessage reads persisted user settings to choose between an archived tip, the
 * nudging intro or a new tip, and the dialog button handlers write back the shown state, timestamp
 * and level. InitNudging must run before any nudging method, since it resolves the persistence
 * manager and tracker they use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using Gandalf.Classes;
using Gandalf.Common;
using Gandalf.Home;
using Gandalf.Home.TopCarousel;
using Gandalf.Managers;
using Gandalf.Managers.StartupManager.Rules;
using Gandalf.Nudging;
using Gandalf.ReceiverInEar;
using Gandalf.UltraFocus;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.EntryFlow;
using Gandalf.ViewModels.Home.Cards;
using Gandalf.ViewModels.Nudging;
using Model;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.ViewModels
{
    public class HomeViewModel : StateMachineViewModel, INudge, IDisposable
    {
        #region Nudging

        /// <summary>
        /// Default for DaysToStartNudgingIntro. SetNudgeMessage shows the intro only when the
        /// elapsed time since the last nudge is strictly greater than this value.
        /// </summary>
        private const double DEFAULT_DAYS_TO_START_NUDGING_INTRO = 2.0;
        /// <summary>
        /// Set only once the touch-sounds warning is actually shown, so the warning appears at most
        /// once per instance. Checks that returned early can still show it on a later trigger.
        /// </summary>
        private bool didShowTouchSoundsWarningDialog = false;

        public IMvxCommand ResetNudgeItemCommand { get; set; }
        public IMvxCommand NudgeItemNotAvailableCommand { get; set; }
        /// <summary>
        /// Backing field for NudgeMessage; the Got it, No thanks and back-to-tips handlers all mark
        /// this field's message as shown.
        /// </summary>
        private NudgeInformation nudgeMessage;

        private double DaysToStartNudgingIntro = DEFAULT_DAYS_TO_START_NUDGING_INTRO;

        private CyveZo.App.Tracking.ITracker _tracker;
        private Persistence.IPersistenceManager _persistenceManager;

        /// <summary>
        /// Shared list reused by both button builders. Each call clears and refills it, so a list
        /// returned earlier changes with the next call.
        /// </summary>
        public List<NudgingDialogButtonViewModel> NudgingDialogButtons { get; private set; } = new List<NudgingDialogButtonViewModel>();

        public MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// Initialize nudge message view, to be ran once during view model construction
        /// </summary>
        public void InitNudging()
        {
            _persistenceManager = Mvx.Resolve<Persistence.IPersistenceManager>();
            _tracker = Mvx.Resolve<CyveZo.App.Tracking.ITracker>();

            ResetNudgeItemCommand = new MvxCommand<NudgeInformation>(OnResetNudgeItemCommand);

            NudgeItemNotAvailableCommand = new MvxCommand<NudgeInformation>(OnNudgeItemNotAvailableCommand);
        }

        /// <summary>
        /// Fetches and sets the nudge message and visibility
        /// </summary>
        public void SetNudgeMessage()
        {
            // The level is stored as an int setting and cast to NudgingLevel; below, it decides
            // between the intro path and the tip path.
            NudgingLevel nudgingLevel = (NudgingLevel)_persistenceManager.GetUserSettingAsInt("settings.nudging.level");

            // This local message is published through NudgeMessage only in the archive branch and
            // in the branch for levels other than NoNudgingLevel. Every other exit leaves the
            // current NudgeMessage as it was.
            NudgeInformation nudgeMessage = _nudgingManager.GetNudgingMessage(nudgingLevel);
            String timestampStr = null;

            // show tips from archive
            if (nudgeMessage != null && nudgeMessage.ShowFromArchive)
            {
                // A tip requested from the archive is shown before any connection, demo-mode or
                // entry-flow check.
                NudgeMessage = nudgeMessage;
                return;
            }
            // Without a connected hearing instrument, neither an automatic tip nor the intro is
            // shown.
            if (!_nudgingManager.AnyConnectedHearingInstruments)
            {
                // No hearing instruments connected
                return;
            }

            // In demo mode, automatic nudging runs only when the demo-mode nudging setting is on.
            if (DemoModeHelper.IsInDemoMode && !_persistenceManager.GetUserSettingAsBool("settings.nudging.in.demo.mode"))
            {
                return;
            }

            // get the nudging timestamp
            timestampStr = _persistenceManager.GetUserSettingAsString("settings.nudging.time.stamp");

            bool nudgingIntroShown = _persistenceManager.GetUserSettingAsBool("settings.nudging.intro.shown");

            // Disabled nudging stops here only after the intro has been shown. While the intro is
            // still pending, a user with nudging disabled can still reach the intro branch below.
            if (((_nudgingManager.NudgingEnabled == false) && (nudgingIntroShown)))
                return;

            // check if user completed the entry flow
            if (_persistenceManager.GetUserSettingAsBool("settings.entry.flow.completed"))
            {
                // noAdvice should be shown
                if (nudgingLevel == NudgingLevel.NoNudgingLevel)
                {
                    // Show the intro in accelerated mode, in netural mode we show noAdvice and intro together
                    bool isAcceleratedMode = _persistenceManager.GetUserSettingAsBool("settings.nudging.accelerated.mode");

                    if (isAcceleratedMode)
                    {
                        // show intro in ammelorated mode
                        ShowViewModel<NudgingIntroViewModel>(null);
                        return;
                    }

                    if (timestampStr == "")
                    {
                        // no timestamp, time out has not been reached yet
                        return;
                    }

                    // With the default of 2.0, an elapsed value of 2.5 shows the intro, while
                    // exactly 2.0 does not.
                    if (_nudgingManager.GetElapsedTimeFromLastNudge() > DaysToStartNudgingIntro)  // not to start too early in the day
                    {
                        // Time limit exceeded, show the Intro
                        ShowViewModel<NudgingIntroViewModel>(null);
                        return;
                    }
                }
                else
                {
                    // The home tab is switched to before the message is published, so it is
                    // selected when the tip appears.
                    if (nudgeMessage != null)
                    {
                        _nudgingManager.NudgingDoneSetTab(0);    // switch to home tab
                        NudgeMessage = nudgeMessage;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the unavailable-feature dialog. The message has its %@ placeholder removed, and
        /// the titles of the selected card's centre cards are appended, joined by " / "; for
        /// example, cards titled "Music" and "TV" give "Music / TV".
        /// </summary>
        private void OnNudgeItemNotAvailableCommand(NudgeInformation nudgeItem)
        {
            // Called with false before the dialog is built, the same call OnResetNudgeItemCommand
            // makes.
            _nudgingManager.ShowFromArchiveNudgeItem(nudgeItem, false);

            StringsIds nudgeFeatureMessage = new StringsIds("WatchFeatureIsNotAvailable").Replace("%@", "");
            string cardNames = "";

            foreach (var card in this.cardModel.SelectedCard.CenterCards)
            {
                cardNames += card.Title;

                // No separator is added after the last card.
                if (this.cardModel.SelectedCard.CenterCards.IndexOf(card) < this.cardModel.SelectedCard.CenterCards.Count - 1)
                {
                    cardNames += " / ";
                }
            }
            nudgeFeatureMessage += cardNames;

            //backto tips and ok
            List<DialogButtonViewModel> buttons = new List<DialogButtonViewModel>{
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("NudgingTipBackToArchiveButton"),
                    new MvxCommand(() => NudgingBackToTips(false)),
                    true),
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("FavoriteDetailsButtonOK"),
                    null,
                    true)
            };

            // The back button calls NudgingBackToTips(false), which only switches to the tips tab
            // without marking anything shown; the OK button has no command.
            DialogViewModel.ShowDialog(null, nudgeFeatureMessage, buttons, UITestIDs.DialogBoxWatchFeatureIsNotAvailable);
        }

        private void OnResetNudgeItemCommand(NudgeInformation nudgeItem)
        {
            _nudgingManager.ShowFromArchiveNudgeItem(nudgeItem, false);
        }

        /// <summary>
        /// Info icon pressed ("No, thanks" was pressed)
        /// </summary>    
        public void NudginghandleNoThanks()
        {
            // Marks the current tip and stamps the time as invariant-culture UTC, so the stored
            // string does not depend on the device culture. It then drops the level to
            // NoNudgingLevel and flushes, so the next SetNudgeMessage takes the NoNudgingLevel
            // path.
            _nudgingManager.MarkNudgeItemAsShown(nudgeMessage);

            _persistenceManager.SetUserSetting("settings.nudging.time.stamp", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            _persistenceManager.SetUserSetting("settings.nudging.level", (int)NudgingLevel.NoNudgingLevel);
            _persistenceManager.FlushUserSettings();

            _tracker.GuidingTipsEvent().GuidingTips("GuidingTip", "Disable");

            // With nudging disabled, SetNudgeMessage returns early once the intro is recorded as
            // shown.
            _nudgingManager.NudgingEnabled = false;
        }

        public void NudgingBackToTips(bool shown)
        {
            // Guards calls made before InitNudging has resolved the persistence manager.
            if (_nudgingManager == null || _persistenceManager == null)
            {
                return;
            }

            if (shown)
            {
                _nudgingManager.MarkNudgeItemAsShown(nudgeMessage);

                _persistenceManager.SetUserSetting("settings.nudging.time.stamp", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                _persistenceManager.FlushUserSettings();
            }

            // Tab 2 is selected in both cases; only when shown is true does the tip get marked and
            // timestamped.
            _nudgingManager.NudgingDoneSetTab(2);   //back to tips
        }

        /// <summary>
        /// Info icon pressed ("Got it!" was pressed)
        /// </summary>
        /// <param name="nudgeMessage">Nudge message</param>
        public void NudginghandleGotIt(NudgeInformation nudgemessage)
        {
            // Acts on the message held in the field behind NudgeMessage. For a top-carousel tip it
            // then also runs the carousel's move-to-selected command.
            _nudgingManager.MarkNudgeItemAsShown(nudgeMessage);

            _persistenceManager.SetUserSetting("settings.nudging.time.stamp", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            _persistenceManager.FlushUserSettings();

            if (NudgeMessage.IsTopCarouselNudge())
            {
                topCaruselle.SelectionMoveToSelectedCommand.Execute();
            }
        }

        public void IncrementNudgeUsecount(int nudgeItem)
        {
            _nudgingManager.IncrementUseCount((NudgeItem)nudgeItem);
        }

        /// <summary>
        /// Buttons of the nudge dialog, depending on whether the tip is shown from the archive
        /// </summary>
        public IEnumerable<NudgingDialogButtonViewModel> GetNudgeDialogButtons(NudgeInformation nudgeMessage)
        {
            // Automatic tips get Don't show again plus Got it; archived tips get Back plus Got it.
            // Both cases return the shared NudgingDialogButtons list.
            if (!nudgeMessage.ShowFromArchive)
            {
                return CreateNudgingAutoDialogButtons();
            }

            return CreateNudgingArchiveDialogButtons();
        }

        private List<NudgingDialogButtonViewModel> CreateNudgingArchiveDialogButtons()
        {
            NudgingDialogButtons.Clear();
            NudgingDialogButtons.Add(CreateBackButton());
            NudgingDialogButtons.Add(CreateGotItButton());
            return NudgingDialogButtons;
        }

        private List<NudgingDialogButtonViewModel> CreateNudgingAutoDialogButtons()
        {
            NudgingDialogButtons.Clear();
            NudgingDialogButtons.Add(CreateDontShowAgainButton());
            NudgingDialogButtons.Add(CreateGotItButton());
            return NudgingDialogButtons;
        }

        private NudgingDialogButtonViewModel CreateGotItButton()
        {
            // NudgeMessage is read when the button is pressed, not when it is built.
            return NudgingDialogViewModelInitArguments.CreateDefaultButton(new StringsIds("NudgingTipConfirmButton"),
                new MvxCommand(() => NudginghandleGotIt(NudgeMessage)),
                true,
                true);
        }

        private NudgingDialogButtonViewModel CreateDontShowAgainButton()
        {
            return NudgingDialogViewModelInitArguments.CreateDefaultButton(new StringsIds("NudgingTipCancelButton"),
                new MvxCommand(NudginghandleNoThanks),
                true,
                false);
        }

        private NudgingDialogButtonViewModel CreateBackButton()
        {
            // Passes true, so the archived tip is marked shown and timestamped before returning to
            // the tips tab.
            return NudgingDialogViewModelInitArguments.CreateDefaultButton(new StringsIds("NudgingTipBackToArchiveButton"),
                new MvxCommand(() => NudgingBackToTips(true)),
                true,
                false);
        }

        #endregion

        #region Public properties

        public NudgeInformation NudgeMessage
        {
            get { return nudgeMessage; }
            set
            {
                // Raises change notification on every set, even when the value is the same.
                nudgeMessage = value;
                RaisePropertyChanged(nameof(NudgeMessage));
            }
        }

        /// <summary>
        /// Test mode card model
        /// </summary>
        public CardsViewModel CardModel
        {
            get { return cardModel; }
        }

        private HomeDisableStateViewModel disableStateModel;

        /// <summary>
        /// Test mode disable control model
        /// </summary>
        public HomeDisableStateViewModel DisableStateModel
        {
            get { return disableStateModel; }

            set { SetProperty(ref disableStateModel, value); }
        }

        /// <summary>
        /// Backed by the visible field.
        /// </summary>
        public bool ProgramOverviewVisible
        {
            get { return visible; }
            set { SetProperty(ref visible, value); }
        }

        /// <summary>
        /// Program overview viewmodel
        /// </summary>
        public ProgramOverviewViewModel ProgramOverview
        {
            get { return programOverview; }
        }

        /// <summary>
        /// Top carousel viewmodel
        /// </summary>
        public TopCarouselViewModel TopCaruselle
        {
            get { return topCaruselle; }
        }

        /// <summary>
        /// Program manager
        /// </summary>
        public ProgramManager ProgramManager
        {
            get { return programManager; }
        }

        /// <summary>
        /// Fine tuning button
        /// </summary>
        public ButtonViewModel FineTuneButton
        {
            get { return finetuneButton; }
        }

        private bool cardsVisible = true;

        public bool CardsVisible
        {
            get
            {
                return cardsVisible;
            }
            set
            {
                SetProperty(ref cardsVisible, value);
            }
        }


        bool deviceVisible;

        public bool DeviceVisible
        {
            get
            {
                return deviceVisible;
            }
            set
            {
                // Notifies only when the value actually changes.
                if (deviceVisible != value)
                {
                    deviceVisible = value;
                    RaisePropertyChanged(() => DeviceVisible);
                }
            }
        }

        private SliderPairViewModel deviceSliderPair;

        public SliderPairViewModel DeviceSliderPair
        {
            get
            {
                return deviceSliderPair;
            }
            set
            {
                if (deviceSliderPair != value)
                {
                    deviceSliderPair = value;
                    RaisePropertyChanged(() => DeviceSliderPair);
                }
            }
        }

        private SliderPairViewModel volumeSliderPair;

        public SliderPairViewModel VolumeSliderPair
        {
            get
            {
                return volumeSliderPair;
            }
            set
            {
                if (volumeSliderPair != value)
                {
                    volumeSliderPair = value;
                    RaisePropertyChanged(() => VolumeSliderPair);
                }
            }
        }

        private HomeNotificationViewModel homeNotification = new HomeNotificationViewModel();

        public HomeNotificationViewModel HomeNotification
        {
            get
            {
                return homeNotification;
            }
            set
            {
                SetProperty(ref homeNotification, value);
            }
        }

        #endregion

        #region Member variables

        // Model
        private readonly IHearingModel _hearingModel;
        private readonly IReceiverInEarManager _rieManager;
        private readonly INudgingManager _nudgingManager;
        private readonly Helpers.IDirectStreamingManager _directStreamingManager;

        // Model managers/custom viewmodels
        private CardsViewModel cardModel;
        private bool visible;
        private ProgramOverviewViewModel programOverview;
        private TopCarouselViewModel topCaruselle;
        private ProgramManager programManager;
        private ButtonViewModel finetuneButton;

        private RieErrorHandler _rieErrorHandler;
        private RieCloudUpdater _rieCloudUpdater;
        private UserDialogHandler _userDialogHandler;

        private bool isDisposed;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public HomeViewModel(IHearingModel hearingModel, IReceiverInEarManager rieManager, INudgingManager nudgingManager, Helpers.IDirectStreamingManager directStreamingManager = null)
        {
            // The three managers are required and throw ArgumentNullException when null. The
            // streaming manager is optional, and LaunchDialog does nothing without it.
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _rieManager = rieManager ?? throw new ArgumentNullException(nameof(rieManager));
            _nudgingManager = nudgingManager ?? throw new ArgumentNullException(nameof(nudgingManager));
            _directStreamingManager = directStreamingManager;

            // Code elsewhere that resolves HomeViewModel from Mvx receives this instance.
            Mvx.RegisterSingleton(typeof(HomeViewModel), this);

            ShowFineTuning = new MvxCommand(() =>
            {
                // Both sides get a program before fine tuning opens; the SoundEnhancer use count
                // is incremented afterwards for nudging.
                cardModel.EnsureLeftProgram();
                cardModel.EnsureRightProgram();
                ShowViewModel<FineTuningViewModel>();
                _nudgingManager.IncrementUseCount(NudgeItem.SoundEnhancer);
            });

            OnRefresh = new MvxCommand(Refresh);

            // Must be resolved before InitUltraFocusDetection, which subscribes to its
            // ProgramChangeInitiated event.
            programManager = Mvx.Resolve<ProgramManager>();

            programOverview = Mvx.IocConstruct<ProgramOverviewViewModel>();

            cardModel = Mvx.IocConstruct<CardsViewModel>();

            disableStateModel = Mvx.IocConstruct<HomeDisableStateViewModel>();

            deviceSliderPair = Mvx.IocConstruct<DeviceSliderPairViewModel>();

            // Both slider pairs are created as their concrete types, which the AdjustVolumes casts
            // below rely on.
            volumeSliderPair = Mvx.IocConstruct<VolumeSliderPairViewModel>();

            topCaruselle = Mvx.IocConstruct<TopCarouselViewModel>();

            (volumeSliderPair as VolumeSliderPairViewModel).AdjustVolumes(false);

            (deviceSliderPair as DeviceSliderPairViewModel).AdjustVolumes(false);

            // Uses ShowFineTuning, so that command must already exist, as it does above.
            finetuneButton = ButtonViewModelFactory.CreateButton("icon_finetune_s", new StringsIds("HomeButtonLabelFineTune"), ShowFineTuning, ColorStyles.Dark);
            finetuneButton.ShowBorder = true;
            finetuneButton.UITestID = UITestIDs.HomeButtonLabelFineTune;

            // Nudging
            InitNudging();

            // Subscribe to hearing system changed to init button states and views again
            _hearingModel.CurrentHearingSystemChanged += CurrentHearingSystemChanged;

            // Create the receiver error handler and start checking for RIE status changes
            InitReceiverDetection();

            // Program cleanup and user dialog, when the program change is started by the user 
            InitUltraFocusDetection();
        }

        /// <summary>
        /// On resume, the dialog check runs only when the system is fully connected; a
        /// hearing-system change calls LaunchDialog without that check.
        /// </summary>
        public void Resumed()
        {
            if (_hearingModel.CurrentHearingSystem.HearingSystemFullyConnected())
            {
                LaunchDialog();
            }
        }

        private void CurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            LaunchDialog();
        }

        /// <summary>
        /// Each early return leaves the shown flag unset, so a later resume or system change tries
        /// again.
        /// </summary>
        private void LaunchDialog()
        {
            if (didShowTouchSoundsWarningDialog)
            {
                return;
            }

            if (DemoModeHelper.IsInDemoMode)
            {
                return;
            }

            if (!Mvx.GetSingleton<ITouchSound>().IsTouchSoundsEnabled)
            {
                return;
            }

            if (_directStreamingManager == null)
            {
                return;
            }

            // Shown only when both the phone and the hearing system support direct streaming.
            if (_directStreamingManager.IsMobileDeviceSupportingStreaming()
                && _directStreamingManager.IsHearingSystemSupportingStreaming())
            {
                ShowTouchSoundsWarningDialog();
            }
        }

        private void Ok()
        {
        }

        private void ShowTouchSoundsWarningDialog()
        {
            // The flag is set before the dialog opens, so repeated triggers do not open it again.
            didShowTouchSoundsWarningDialog = true;

            var ok = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConsentPopupButtonOK"), new MvxCommand(Ok), true);
            DialogViewModel.ShowDialog(new StringsIds("PhoneClipIssueAndroidNotificationTitle"), new StringsIds("AndroidTouchSoundsNotificationBody"), new[] { ok }, uitestid: null);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Cleanup
        /// </summary>
        public override void Cleanup()
        {
        }

        /// <summary>
        /// Tear down
        /// </summary>
        public override void TearDown()
        {
        }

        #endregion

        #region Private action methods

        private void Refresh()
        {
            // Makes bindings re-read every property of this view model.
            RaiseAllPropertiesChanged();
        }

        #endregion

        #region Command properties

        /// <summary>
        /// Show fine tuning view command
        /// </summary>
        public MvxCommand ShowFineTuning { get; private set; }

        /// <summary>
        /// Refresh command
        /// </summary>
        public MvxCommand OnRefresh { get; private set; }

        #endregion

        /// <summary>
        /// The error handler and the cloud updater are held in fields for as long as this view
        /// model exists.
        /// </summary>
        private void InitReceiverDetection()
        {
            // Create the receiver error handler - this will show and dismiss dialogs based on RIE status
            _rieErrorHandler = Mvx.IocConstruct<RieErrorHandler>();

            // Start detecting/checking for receiver errors
            _rieManager.RieStatusChanged += OnRieStatusChanged;

            // Update CDF with RIE data - also when restoring
            // Note: device info will be updated separately
            _rieCloudUpdater = Mvx.IocConstruct<RieCloudUpdater>();
        }

        /// <summary>
        /// On each receiver status change, the startup manager is asked whether the receiver-in-ear
        /// dialog rule matches; if it does, Start is called.
        /// </summary>
        private async void OnRieStatusChanged(object sender, EventArgs e)
        {
            var startupManager = Mvx.GetSingleton<IStartupManager>();
            if (await startupManager.GetRule<ReceiverInEarDialogRule>().IsMatchAsync())
            {
                startupManager.Start();
            }
        }

        private void InitUltraFocusDetection()
        {
            _userDialogHandler = Mvx.IocConstruct<UserDialogHandler>();

            // Detached again in Dispose(true).
            programManager.ProgramChangeInitiated += OnProgramChangeInitiated;
        }

        private async void OnProgramChangeInitiated(object sender, EventArgs e)
        {
            // Each initiated program change re-runs the handler's CheckUFRule.
            _userDialogHandler.CheckUFRule();
        }

        #region Dispose

        /// <summary>
        /// Finalization is suppressed first; Dispose(true) then detaches the three event handlers.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Runs once per instance. Only an explicit Dispose unsubscribes the handlers; the
        /// finalizer passes false and only sets the flag.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                _hearingModel.CurrentHearingSystemChanged -= CurrentHearingSystemChanged;
                _rieManager.RieStatusChanged -= OnRieStatusChanged;
                programManager.ProgramChangeInitiated -= OnProgramChangeInitiated;
            }

            isDisposed = true;
        }

        /// <summary>
        /// Runs only for instances never disposed explicitly, and only marks them disposed.
        /// </summary>
        ~HomeViewModel()
        {
            Dispose(false);
        }

        #endregion
    }
}
