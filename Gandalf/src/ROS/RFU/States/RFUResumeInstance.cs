/*
 * Drives one resume attempt of an interrupted firmware update from inside a state machine. Each
 * Setup method clears the buttons and reloads the page with freshly built elements. Each async
 * Handle method waits, polls or delays, then evaluates the next event on Model. SetupAsync must
 * run first, because it loads the package, the paired count, the ear side and the mode flags that
 * the later displays and ReportFailureAsync read. Buttons and the cancel dialog send the user's
 * choices back as named events through the same Model.Evaluate call, and Cleanup removes this
 * flow's entry from the update cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ROS.RFU.States;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using Common.Statemachine.Model;
using Common.Statemachine.Runtime;
using Model;
using CyveZo.App.Tracking.Gandalf.Extensions;
using CyveZo.XPlatform.CloudCommonData.Models;

using RemotePackageDataTypeRFU = CyveZo.XPlatform.CloudCommonData.RemotePackageDataTypeRFU;
using RFUStatus = CyveZo.XPlatform.CloudCommonData.RFUStatus;
using MvvmCross.Platform;
using Common.Logging;
using Common;
using MvvmCross.Core.Navigation;
using CyveZo.App.Tracking;
using Cloud;
using Cloud.Extensions;
using Resources;

namespace Gandalf.ROS.RFU.States
{
    public sealed class RfuResumeInstance : AbstractRfuResumeInstance
    {
        /// <summary>
        /// Height of the thin spacer placed around titles and between the failure sections.
        /// </summary>
        private const float HeaderSpaceHeight = 8.0f;
        /// <summary>
        /// Built once for the type from the light theme's caption style with centered alignment,
        /// and shared by every centered paragraph on these pages.
        /// </summary>
        private static readonly FontStyle CenteredCaptionHeader = CreateCenteredCaptionHeader();
        private static readonly GNColor HeaderSpaceBackgroundColor = RosStylingHelper.MessageTitleBackgroundColor;
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RfuResumeInstance>();

        /// <summary>
        /// Rejects a null flow, view model or state machine, checked in that order, so the other
        /// members can use all three without null checks.
        /// </summary>
        public RfuResumeInstance(global::Common.Statemachine.Model.StateMachine<AbstractRfuResumeInstance> model, AbstractRfuPageViewModel viewModel, RfuFlow stateData)
        {
            if (stateData == null) throw new ArgumentNullException(nameof(stateData));
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            if (model == null) throw new ArgumentNullException(nameof(model));

            FlowData = stateData;
            ViewModel = viewModel;
            Model = model;
        }

        private static FontStyle CreateCenteredCaptionHeader()
        {
            FontStyle header = SharedThemeManager.LightTheme.FontStyles.CaptionHeaderLeft;
            header.HorizontalAlignment = Alignment.Center;

            return header;
        }

        public global::Common.Statemachine.Model.StateMachine<AbstractRfuResumeInstance> Model { get; private set; }
        public AbstractRfuPageViewModel ViewModel { get; private set; }
        public RfuFlow FlowData { get; private set; }
        private string SideLabel { get; set; }

        private Earside Side { get; set; }
        
        /// <summary>
        /// Resolved from the hearing model singleton on every read, so the per-side states below
        /// reflect the live system at the moment a page is built.
        /// </summary>
        private Model.IHearingSystem HearingSystem
        {
            get { return Mvx.GetSingleton<Model.IHearingModel>().LiveHearingSystem; }
        }

        /// <summary>
        /// Set in SetupAsync to the first paired instrument whose HIID matches the package's, or
        /// null when none matches.
        /// </summary>
        private Model.IHearingInstrument HearingInstrument { get; set; }

        /// <summary>
        /// Snapshot taken in SetupAsync. Values below 2 select the singular texts: 0 or 1 gives the
        /// single-instrument wording, 2 gives the plural.
        /// </summary>
        private int PairedHiCount { get; set; }

        /// <summary>
        /// Resolved on every access and used only when the leave button of the cancel dialog is
        /// pressed.
        /// </summary>
        private CyveZo.App.Tracking.ITracker _tracker
        {
            get { return Mvx.Resolve<CyveZo.App.Tracking.ITracker>(); }
        }

        /// <summary>
        /// Only the side being updated can show a failed state. With Side = Left, a left instrument
        /// that is neither Missing nor Success shows as Connecting, while the right one shows
        /// Success unless it is Missing.
        /// </summary>
        private Model.HearingInstrumentState LeftErrorState
        {
            get { return Side == Earside.Left ? GetErrorState(HearingSystem.HILeft) : GetSuccessState(HearingSystem.HILeft); }
        }

        private Model.HearingInstrumentState RightErrorState
        {
            get { return Side == Earside.Right ? GetErrorState(HearingSystem.HIRight) : GetSuccessState(HearingSystem.HIRight); }
        }

        /// <summary>
        /// Ignores the update side: each instrument shows Success unless it is Missing, as used on
        /// the page for a failure where the instruments still work.
        /// </summary>
        private Model.HearingInstrumentState LeftSuccessState
        {
            get { return GetSuccessState(HearingSystem.HILeft); }
        }

        private Model.HearingInstrumentState RightSuccessState
        {
            get { return GetSuccessState(HearingSystem.HIRight); }
        }

        /// <summary>
        /// Current update entry, loaded in SetupAsync; its hearing instrument supplies the HIID,
        /// the ear side and the data sent by ReportFailureAsync.
        /// </summary>
        private RemoteFirmwareUpdateInfo Package { get; set; }
        
        public override async Task SetupAsync()
        {
           
            // Counted before any page is built, so the singular or plural wording stays fixed for
            // this attempt.
            PairedHiCount = HearingSystem.GetPairedHearingInstruments().Count;
            // The setup page with both sides Connecting and a spinner is shown, without footer
            // buttons, while the mode query below is awaited.
            ViewModel.Footer.ButtonList.Clear();
            ViewModel.PageElements.Reload(CreateSetupElements());

            Package = FlowData.GetCurrentValue();

            var hiId = Package.HearingInstrument.HIID;
            // Matched by HIID CompareTo == 0; FirstOrDefault leaves null when the package's
            // instrument is not among the paired ones.
            HearingInstrument = HearingSystem.GetPairedHearingInstruments().FirstOrDefault(x => x.Info.HIID.CompareTo(hiId) == 0);
            // Queries one mode covering all paired instruments, not only the matched one.
            var mode = await Mvx.GetSingleton<RfuFlowManager>().GetWorstHiModeForPairedHearingInstruments();

            logger.Trace("GetFirmwareUpdateHIModeAsync returned {0} for {1} hi ({2})", mode, Package.HearingInstrument.EarSide, hiId);

            // The lower-cased side name is later inserted into the failure text in
            // CreateFailedNotWorkingElements.
            SideLabel = (Package.HearingInstrument.EarSide == Earside.Left ? Strings.ROSNewRSRDefineEarsideLabelLeft : Strings.ROSNewRSRDefineEarsideLabelRight).ToLower();
            Side = Package.HearingInstrument.EarSide;
             
            // The two flags are exact opposites here, since any mode other than NORMAL counts as
            // needing a reboot. HandleWaitForRebootAsync later updates InNormalMode and
            // RebootFailed but leaves RebootNeeded as set here.
            RebootNeeded = !(mode == FirmwareUpdateManagerHIMode.FIRMWARE_UPDATE_MODE_NORMAL);
            InNormalMode = mode == FirmwareUpdateManagerHIMode.FIRMWARE_UPDATE_MODE_NORMAL;
            logger.Trace("Init completed. Reboot needed: {0}", RebootNeeded);
            // Fired last, so the flags and fields above are already set when the state machine
            // evaluates this instance.
            Model.Evaluate(this, "InitCompleted");
        }

        public override void SetupCancellingDisplay()
        {            
            DisplayCancelDialog();
        }

        public override void SetupIntroDisplay()
        {
            ClearButtons();

            // The centered button sends the Resume event, and the cancel icon sends RequestCancel.
            ViewModel.Footer.AddButton(CreateCenteredActionButton(new StringsIds("RemoteOptimizationRFXInstallationRetryButtonText"), "Resume"));
            ViewModel.Buttons.Add(CreateCancelButton());

            // The intro body text depends on Side, and the per-side states come from
            // LeftErrorState and RightErrorState.
            ViewModel.Reload(CreateIntroElements());
        }

        public override void SetupRebootNeededDisplay()
        {
            ClearButtons();

            // Continue sends ContinueWaitForReboot, and the cancel icon sends RequestCancel.
            ViewModel.Footer.AddButton(CreateCenteredActionButton(new StringsIds("EntryflowButtonContinue"), "ContinueWaitForReboot"));
            ViewModel.Buttons.Add(CreateCancelButton());

            ViewModel.Reload(CreateRebootNeededElements());
        }

        public override void DisplayResumeInstallation()
        {
            // Stores this page's view model on the flow before navigating, because the preflight
            // page receives only the flow id.
            FlowData.Launcher = ViewModel;
            NavigationHelper.ShowViewModel<RfuPreflightViewModel>(new PageViewModelInitArguments() { FlowId = FlowData.Id });
        }

        public override void SetupCancellingRebootDisplay()
        {
            DisplayCancelDialog();
        }

        public override void SetupWaitingForRebootDisplay()
        {
            // No buttons are offered while the reboot is awaited.
            ClearButtons();
            ViewModel.Reload(CreateWaitingForRebootElements());
        }

        public override async Task HandleWaitForRebootAsync()
        {
            // Short pause before the first poll.
            await Task.Delay(200);

            // Polls until the mode leaves RESET_REQUIRED or 60 seconds have elapsed; the loop
            // issues one query after another with no delay between them.
            TimeSpan timeOut = TimeSpan.FromSeconds(60);
            Stopwatch watch = new Stopwatch();
            watch.Start();

            // Seeded with RESET_REQUIRED so the loop queries at least once.
            FirmwareUpdateManagerHIMode mode = FirmwareUpdateManagerHIMode.FIRMWARE_UPDATE_MODE_JB7143_RESET_REQUIRED;
            RfuFlowManager rfuFlowMgr = Mvx.GetSingleton<RfuFlowManager>();
            while (mode == FirmwareUpdateManagerHIMode.FIRMWARE_UPDATE_MODE_JB7143_RESET_REQUIRED && timeOut > watch.Elapsed)
            {
                mode = await rfuFlowMgr.GetWorstHiModeForPairedHearingInstruments();
            }
            // Three outcomes: still RESET_REQUIRED after 60 s sets RebootFailed; NORMAL sets
            // InNormalMode; any other mode leaves both false.
            RebootFailed = mode == FirmwareUpdateManagerHIMode.FIRMWARE_UPDATE_MODE_JB7143_RESET_REQUIRED;
            InNormalMode = mode == FirmwareUpdateManagerHIMode.FIRMWARE_UPDATE_MODE_NORMAL;
            // Evaluated in every outcome, so the state machine chooses the next state from the
            // flags just set.
            Model.Evaluate(this, "WaitingForRebootCompleted");
        }

        public override void SetupRebootCompletedDisplay()
        {
            ClearButtons();
            ViewModel.Reload(CreateRebootCompletedElements());
        }

        public override async Task HandleRebootCompletedAsync()
        {
            // Keeps the reboot-completed page on screen for four seconds before sending the next
            // event.
            await Task.Delay(4000);
            Model.Evaluate(this, "HandlingRebootCompleted");
        }

        public override void SetupCancellingWaitingForRebootDisplay()
        {
            
        }

        public override void SetupFailedNotWorkingDisplay()
        {
            ClearButtons();

            // Only a close button is offered; this page has no retry.
            ViewModel.Footer.AddButton(ViewModel.CreateCloseRecoveryButton(ViewModel));

            ViewModel.Reload(CreateFailedNotWorkingElements());
        }

        public override async Task ReportFailureAsync()
        {
            logger.Trace("Reporting failure to cloud…");

            try
            {
                // The status marks this update id as a failed firmware update for the package's
                // instrument.
                var status = new RemoteFirmwareUpdateDataModel()
                {
                    RFUID = FlowData.RfuId,
                    Status = RFUStatus.Fail,
                    RFUType = RemotePackageDataTypeRFU.Firmware,
                    HearingInstrument = Package.HearingInstrument.ToHIDataModel()
                };

                // In simulation mode the status is built but not sent.
                if (!RfuInstallation.SimulateRfuInstallation)
                {
                    var cmManager = await global::Common.Singleton.Get<ICloudManager>();
                    await cmManager.RFU.UpdateRfuStatusAsync(status);
                }
            }
            catch (Exception ex)
            {
                // Any exception from building or sending is logged here, so the handler completes
                // normally even when the report fails.
                logger.Error(ex, "Failed RFU recovery could not report failure to cloud");
            }
        }

        public override void Cleanup()
        {
            logger.Trace("Cleaning up RFU cache…");

            // Saves only when an entry was actually removed, so a repeated Cleanup leaves the
            // stored cache unwritten.
            if (ROSCacheHelper.RfuCache.Items.Remove(FlowData))
            {
                logger.Trace("Saving cleaned-up RFU cache…");
                ROSCacheHelper.RfuCache.Save();
            }

            logger.Trace("RFU cache clean-up done");
        }

        public override void SetupFailedWithWorkingHIsDisplay()
        {
            ClearButtons();

            ViewModel.Footer.AddButton(ViewModel.CreateCloseRecoveryButton(ViewModel));

            // Unlike the not-working page, both instruments here use the success getters, so
            // neither shows as Connecting.
            ViewModel.Reload(CreateFailedWithWorkingHIsElements());
        }

        /// <summary>
        /// Shown by SetupAsync before the mode is known: both sides Connecting, errors hidden, and
        /// a spinner at the bottom.
        /// </summary>
        private IEnumerable<PageElementViewModel> CreateSetupElements()
        {
            foreach (var element in CreateTitleElement(new StringsIds("RFUInstallationResumeTitle")))
                yield return element;

            yield return CreateSpace(HeaderSpaceBackgroundColor, 40f);

            yield return CreateConnectionView(false, global::Model.HearingInstrumentState.Connecting, global::Model.HearingInstrumentState.Connecting);

            yield return CreateSpace(HeaderSpaceBackgroundColor, 16f);

            yield return new ParagraphPageElementViewModel(new StringsIds("RemoteOptimizationRFXInstallationLabelInstallUpdatePleaseWait"), CenteredCaptionHeader)
            {
                BackgroundColor = HeaderSpaceBackgroundColor,
            };

            yield return CreateSpace(HeaderSpaceBackgroundColor, 16f);

            yield return CreateSpinner();
        }

        private IEnumerable<PageElementViewModel> CreateIntroElements()
        {
            // Left-side body text when Side is Left, the right-side variant otherwise.
            foreach (var element in CreateTitleElement(new StringsIds("RFUInstallationResumeTitle"), Side == Earside.Left ? new StringsIds("RFUInstallationResumeRetryBody") : new StringsIds("RFUInstallationResumeRetryBodyRightHI")))
                yield return element;

            yield return CreateConnectionView(false, LeftErrorState, RightErrorState);

            yield return CreateSpace(HeaderSpaceBackgroundColor, 16f);

            yield return new ParagraphPageElementViewModel(new StringsIds("RFUInstallationResumeRetryHeader"), CenteredCaptionHeader)
            {
                BackgroundColor = HeaderSpaceBackgroundColor,
            };

            yield return CreateSpace(HeaderSpaceBackgroundColor, 16f);
        }

        private IEnumerable<PageElementViewModel> CreateRebootNeededElements()
        {
            // With 0 or 1 paired instruments, both the title and the caption use the singular
            // texts.
            var title = PairedHiCount < 2 ? new StringsIds("RFUInstallationResumeRestartHearingAidSingle") : new StringsIds("RFUInstallationResumeRestartHearingAids");
            var captionText = PairedHiCount < 2 ? new StringsIds("RFUInstallationResumeLabelRestartHaSingle") : new StringsIds("RFUInstallationResumeLabelRestartHA");
            
            foreach (var element in CreateTitleElement(new StringsIds("RFUInstallationResumeTitle"), title))
                yield return element;

            // A reboot animation is shown on this page instead of the connection view.
            yield return new RebootAnimationPageElementViewModel();

            yield return CreateSpace(HeaderSpaceBackgroundColor, 16f);

            yield return new ParagraphPageElementViewModel(captionText, CenteredCaptionHeader)
            {
                BackgroundColor = HeaderSpaceBackgroundColor,
            };

            yield return CreateSpace(HeaderSpaceBackgroundColor, 16f);
        }

        private IEnumerable<PageElementViewModel> CreateFailedNotWorkingElements()
        {
            // SideLabel fills the failure text; for example, the lower-cased left label when the
            // left instrument was being updated.
            var message1 = new StringsIds("RFUInstallationFailedText2").Format(SideLabel);
            var title2 = new StringsIds("RFUUltimateErrorContactHCPLabel");
            var message2 = new StringsIds("RFUInstructionsHCPContact");

            yield return CreateHeaderSpace();

            yield return MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds("RFUInstallationFailedTitle"));
            yield return MessagePageElementViewModel.CreateHeaderMessageWithText(message1);

            // Errors are shown: the update side can display Missing or Connecting in the alert
            // color, with the failure icon in the center.
            yield return CreateConnectionView(true, LeftErrorState, RightErrorState);

            // A full-width divider in the page background color separates the failure section from
            // the contact section below it.
            yield return new DividerPageElementViewModel() { Height = HeaderSpaceHeight, BackgroundColor = SharedThemeManager.LightTheme.Background, IndentationLevel = -1 };
            yield return CreateHeaderSpace();

            yield return MessagePageElementViewModel.CreateCaptionHeaderWithText(title2);
            yield return MessagePageElementViewModel.CreateHeaderMessageWithText(message2);
        }

        private IEnumerable<PageElementViewModel> CreateFailedWithWorkingHIsElements()
        {
            var message1 = new StringsIds("RFUInstallationResumeUnsuccessfulBody1");
            // As on the other pages, fewer than 2 paired instruments selects the singular header
            // and text.
            var title2 = (PairedHiCount < 2) ? new StringsIds("RFUInstructionsFailureStillWorkingHeaderSingle") : new StringsIds("RFUInstructionsFailureStillWorkingHeader");
            var message2 = (PairedHiCount < 2) ? new StringsIds("RFUInstructionsFailureOutOfSyncStillWorkingTextSingleHA") : new StringsIds("RFUInstructionsFailureOutOfSyncStillWorkingText");

            yield return CreateHeaderSpace();

            yield return MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds("RFUInstallationFailedSubtitle"));
            yield return MessagePageElementViewModel.CreateHeaderMessageWithText(message1);

            yield return CreateConnectionView(true, LeftSuccessState, RightSuccessState);

            yield return new DividerPageElementViewModel() { Height = HeaderSpaceHeight, BackgroundColor = SharedThemeManager.LightTheme.Background, IndentationLevel = -1 };
            yield return CreateHeaderSpace();

            yield return MessagePageElementViewModel.CreateCaptionHeaderWithText(title2);
            yield return MessagePageElementViewModel.CreateHeaderMessageWithText(message2);
        }

        private IEnumerable<PageElementViewModel> CreateWaitingForRebootElements()
        {
            var title = (PairedHiCount < 2) ? new StringsIds("RFUInstallationResumeTextWaitingSingle") : new StringsIds("RFUInstallationResumeTextWaiting");
            var captionText = (PairedHiCount < 2) ? new StringsIds("GCConnecting3BHeaderSingle") : new StringsIds("GCConnecting3BHeader");

            foreach (var element in CreateTitleElement(new StringsIds("RFUInstallationResumeTitle"), title))
                yield return element;

            // A card image takes the place of the connection view while waiting.
            yield return CreateWaitingForRebootCardElement();

            yield return CreateSpace(HeaderSpaceBackgroundColor, 16f);

            yield return new ParagraphPageElementViewModel(captionText, CenteredCaptionHeader)
            {
                BackgroundColor = HeaderSpaceBackgroundColor,
            };

            yield return CreateSpace(HeaderSpaceBackgroundColor, 16f);

            yield return CreateSpinner();
        }

        private IEnumerable<PageElementViewModel> CreateRebootCompletedElements()
        {
            var captionText = (PairedHiCount < 2) ? new StringsIds("RFUInstallationResumeLabelHAIFoundSingle") : new StringsIds("RFUInstallationResumeLabelHAIFound");

            foreach (var element in CreateTitleElement(new StringsIds("RFUInstallationResumeTitle")))
                yield return element;

            yield return CreateSpace(HeaderSpaceBackgroundColor, 40f);

            // Card image shown in place of the connection view once the instruments are found.
            yield return CreateRebootCompletedCardElement();

            yield return CreateSpace(HeaderSpaceBackgroundColor, 16f);

            yield return new ParagraphPageElementViewModel(captionText, CenteredCaptionHeader)
            {
                BackgroundColor = HeaderSpaceBackgroundColor,
            };

            yield return CreateSpace(HeaderSpaceBackgroundColor, 16f);

            yield return CreateSpinner();
        }

        /// <summary>
        /// Yields header space, caption, optional subtitle and header space: three elements when
        /// subTitle is null or its Text is blank, four otherwise.
        /// </summary>
        private IEnumerable<PageElementViewModel> CreateTitleElement(StringsIds title, StringsIds subTitle = null)
        {
            yield return CreateHeaderSpace();
            yield return MessagePageElementViewModel.CreateCaptionHeaderWithText(title);
            if (subTitle != null && !string.IsNullOrWhiteSpace(subTitle.Text)) yield return MessagePageElementViewModel.CreateHeaderMessageWithText(subTitle);
            yield return CreateHeaderSpace();
        }

        /// <summary>
        /// Every spacer here shares indentation -1 and differs only in color and height.
        /// </summary>
        private static PageElementViewModel CreateSpace(GNColor background, float height)
        {
            return new DividerPageElementViewModel() { BackgroundColor = background, Height = height, IndentationLevel = -1 };
        }

        private static PageElementViewModel CreateHeaderSpace()
        {
            return CreateSpace(HeaderSpaceBackgroundColor, HeaderSpaceHeight);
        }

        private static PageElementViewModel CreateSpinner()
        {
            return new AnimatedSpinnerPageElementViewModel();
        }

        /// <summary>
        /// The command can always execute and evaluates the given event name on the state machine
        /// at each click.
        /// </summary>
        private ToolbarButtonViewModel CreateCenteredActionButton(StringsIds text, string eventName)
        {
            var label = new LabelViewModel
            {
                Text = text,
                FontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveRight,
            };

            var command = new SimplePageButtonCommand((obj) => Model.Evaluate(this, eventName), (arg) => true);

            return new ToolbarButtonViewModel
            {
                ButtonType = ToolbarButtonType.Standard,
                Click = command,
                HorizontalAlignment = Alignment.Center,
                Label = label,
            };
        }

        /// <summary>
        /// An always-executable close icon that sends RequestCancel.
        /// </summary>
        private ToolbarButtonViewModel CreateCancelButton()
        {
            var command = new SimplePageButtonCommand((obj) => Model.Evaluate(this, "RequestCancel"), (arg) => true);

            var icon = new IconViewModel
            {
                IconName = "icon_close_m",
                NormalColor = SharedThemeManager.LightTheme.Element,
            };

            return new ToolbarButtonViewModel
            {
                ButtonType = ToolbarButtonType.Cancel,
                Click = command,
                Icon = icon,
            };
        }

        /// <summary>
        /// Clears both the top button list and the footer, so each page starts without buttons left
        /// over from the previous state.
        /// </summary>
        private void ClearButtons()
        {
            ViewModel.Buttons.Clear();
            ViewModel.Footer.ButtonList.Clear();
        }

        /// <summary>
        /// Without showError, errors are hidden and the default center is kept; with it, the center
        /// carries the failure icon. Each side then gets its state and a color from
        /// ColorForConnectionState.
        /// </summary>
        private ConnectionProgressViewModel CreateConnectionView(bool showError, Model.HearingInstrumentState leftState, Model.HearingInstrumentState rightState)
        {
            var element = new ConnectionProgressViewModel(true, false)
            {
                HideErrors = !showError
            };

            if (showError)
            {
                UpdateCenterIcon(element, CreateErrorIcon());
            }

            element.UpdateDisplay(global::Model.HearingInstrumentSide.Left, leftState, ColorForConnectionState(leftState));

            element.UpdateDisplay(global::Model.HearingInstrumentSide.Right, rightState, ColorForConnectionState(rightState));

            return element;
        }

        /// <summary>
        /// Alert color for any state other than Success; null leaves the default color in place.
        /// </summary>
        private GNColor? ColorForConnectionState(Model.HearingInstrumentState state)
        {
            return state != global::Model.HearingInstrumentState.Success ? SharedThemeManager.LightTheme.Alert : (GNColor?)null;
        }

        /// <summary>
        /// Enables the check-mark slot of the status, marks it successful and puts the given icon
        /// in that slot.
        /// </summary>
        private void UpdateCenterIcon(ConnectionProgressViewModel element, IconViewModel icon)
        {
            var status = element.ConnectionStatus;
            status.EnableCheckMark = true;
            status.Success = true;
            status.CheckMark = icon;
        }

        private static IconViewModel CreateErrorIcon()
        {
            return new IconViewModel
            {
                IconName = "con_middle_fail",
                NormalColor = SharedThemeManager.LightTheme.Alert
            };
        }

        private PageElementViewModel CreateWaitingForRebootCardElement()
        {
            var image = new IconViewModel()
            {
                IconName = "atrusted_animation00",
                NormalColor = GNColor.Empty
            };

            return new CardImagePageElementViewModel() { Image = image };
        }

        private PageElementViewModel CreateRebootCompletedCardElement()
        {
            var image = new IconViewModel()
            {
                IconName = "pairing_found01",
                NormalColor = GNColor.Empty
            };

            return new CardImagePageElementViewModel() { Image = image };
        }

        /// <summary>
        /// Missing and Success pass through unchanged; every other state is shown as Connecting.
        /// </summary>
        private Model.HearingInstrumentState GetErrorState(Model.IHearingInstrument hi)
        {
            switch (hi.State)
            {
                case global::Model.HearingInstrumentState.Missing:
                    return global::Model.HearingInstrumentState.Missing;

                case global::Model.HearingInstrumentState.Success:
                    return global::Model.HearingInstrumentState.Success;

                default:
                    return global::Model.HearingInstrumentState.Connecting;
            }
        }

        /// <summary>
        /// Every state except Missing becomes Success.
        /// </summary>
        private Model.HearingInstrumentState GetSuccessState(Model.IHearingInstrument hi)
        {
            if (hi.State == global::Model.HearingInstrumentState.Missing)
                return global::Model.HearingInstrumentState.Missing;

            return global::Model.HearingInstrumentState.Success;
        }

        /// <summary>
        /// The two buttons set a captured flag, and the dontClose callback passed to ShowDialog
        /// reads it. The callback sends Cancel if the leave button's command ran last, and
        /// AbortCancel otherwise, including when neither command ran.
        /// </summary>
        private void DisplayCancelDialog()
        {
            var abortRecovery = false;
            Action<DialogViewModel> dontClose = dlg =>
            {
                if (abortRecovery)
                    Model.Evaluate(this, "Cancel");
                else
                    Model.Evaluate(this, "AbortCancel");
            };

            var cancelCommand = new MvxCommand(() =>
            {
                abortRecovery = true;
                // A tracking event is recorded only when the user chooses to leave.
                _tracker.RFUEvent().FirmwareUpdateInstalled("ResumeInstallation", "Leave", "NoFail");
            });

            var abortCommand = new MvxCommand(() =>
            {
                abortRecovery = false;
            });

            var buttons = new List<DialogButtonViewModel>()
            {
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("RemoteOptimizationRFXInstallationLabelCloseAfterInstall"), cancelCommand, true),
                DialogViewModelInitArguments.CreateBoldButton(new StringsIds("RFUInstallationResumeCloseNotificationLabelDontClose"), abortCommand, true)
            };

            // The body uses the right-side text when Side is Right, the same choice the intro page
            // makes.
            DialogViewModel.ShowDialog
            (
               new StringsIds("RFUInstallationResumeCloseNotificationHeader"),
               Side == Earside.Right ? new StringsIds("RFUInstallationResumeRetryBodyRightHI") : new StringsIds("RFUInstallationResumeRetryBody"),
               buttons,
               float.NaN,
               DialogPlacement.NotSet,
               null,
               false,
               dontClose,
               false,
               GNOrientation.Horizontal,
               UITestIDs.DialogBoxHiInstallationRetry
            );
        }
    }

}
