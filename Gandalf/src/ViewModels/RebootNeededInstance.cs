using Common;
using Common.Statemachine.Model;
using Common.Statemachine.Runtime;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Gandalf.ViewModels
{
    /// <summary>
    /// This class represents an instance of the RebootNeeded state machine. It contains the UI actions
    /// </summary>
    public abstract class RebootNeededInstance : StateMachineInstance<RebootNeededInstance>, IDisposable
    {
        /// <summary>
        /// Shared by all instances; used only for trace messages about scanning and ready check
        /// state.
        /// </summary>
        private static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<RebootNeededInstance>();
        private bool isDisposed;
        protected const float HeaderSpaceHeight = 8.0f;
        protected static readonly GNColor HeaderSpaceBackgroundColor = SharedThemeManager.LightTheme.Background;
        protected static readonly FontStyle CenteredCaptionHeader = SharedThemeManager.LightTheme.FontStyles.CaptionHeaderLeft.Bolded().Aligned(Alignment.Center);
        private ReadyCheckListViewModel readyCheck;
        private Model.IHearingModel hearingModel;

        public RebootNeededInstance(RebootNeededStateMachine sm)
        {
            SM = sm;
            hearingModel = MvvmCross.Platform.Mvx.GetSingleton<Model.IHearingModel>();
            // Captured once at construction, so pairing changes during the flow do not switch the
            // single and plural texts. A count of 0 or 1 picks the single texts.
            PairedHiCount = hearingModel.CurrentHearingSystem.GetPairedHearingInstruments().Count;
        }

        /// <summary>
        /// The StateMachine that is controlling the instance lifecycle
        /// </summary>
        public RebootNeededStateMachine SM { get; private set; }

        /// <summary>
        /// Gets or sets the page to display state information in
        /// </summary>
        public PageViewModelBase Page { get; set; }

        /// <summary>
        /// Gets the current number of times this operation has been performed
        /// </summary>
        public int CurrentNumberOfRetries { get; protected set; }

        /// <summary>
        /// With the default of 3, CanRetry is true after 0, 1 or 2 recorded failures and false
        /// after the third.
        /// </summary>
        public int MaxNumberOfRetries { get; set; } = 3;

        /// <summary>
        /// Gets a value indicating whether this operation may be executed more times
        /// </summary>
        public bool CanRetry => CurrentNumberOfRetries < MaxNumberOfRetries;

        /// <summary>
        /// The footer with buttons configured by the instance
        /// </summary>
        protected FooterViewModel Footer => Page.Footer;

        protected int PairedHiCount { get; set; }

        protected ReadyCheckListViewModel ReadyCheck
        {
            get => readyCheck;
            set
            {
                // Replacing the ready check disposes the previous one, but assigning the same
                // instance again must not dispose the one still in use. Setting null disposes the
                // current one.
                if (readyCheck != null && readyCheck != value)
                {
                    readyCheck.Dispose();
                }

                readyCheck = value;
            }
        }

        /// <summary>
        /// Set while the ready check or its cancel dialog is on screen so PerformReadyCheck
        /// does not rebuild the list when the flow returns from the cancel confirmation.
        /// </summary>
        protected bool IsDisplayingReadyCheck
        {
            get;
            set;
        }

        protected abstract StringsIds CancelDialogMessage { get; }

        public string RebootVideo
        {
            get
            {
                // A single instrument that supports battery charging is enough to pick the
                // rechargeable reboot clip.
                if (hearingModel.CurrentHearingSystem.HearingInstruments.Any(x => x.BatteryChargingSupported))
                {
                    return "rhi_reboot_trusted";
                }
                return "hi_reboot_trusted";
            }
        }

        /// <summary>
        /// Handles the DisplayIntro action which displays the initial reboot information and provides an opportunity to start the flow
        /// </summary>
        public virtual void DisplayIntro()
        {
            VerifyCanPerformOperations();
            // Leaving the ready check screens clears the flag so a later ready check is built
            // afresh.
            IsDisplayingReadyCheck = false;
            Page.Reload(CreateIntroElements());

            // The button event names must match the transitions defined in the RebootNeeded state
            // machine.
            Footer.ButtonList.Reload(new[] {
                this.CreateCancelButton("RebootCancelled"),
                this.CreateToolbarButton(new StringsIds("EntryflowButtonContinue"), "WaitingToStartCompleted")
                });
        }

        /// <summary>
        /// Handles the DisplayWaitingForHearingAids action which displays the connecting to HIs - please wait screen and attempts to find the HIs for one minute
        /// </summary>
        public virtual void DisplayWaitingForHearingAids()
        {
            VerifyCanPerformOperations();
            IsDisplayingReadyCheck = false;
            // Buttons are cleared before the page reload so no action from the previous screen
            // stays clickable while scanning.
            Footer.ButtonList.Clear();
            Page.Reload(CreateWaitingForHearingAidsElements());

            // The continuation runs on the captured UI context because Evaluate drives page
            // changes. Scheduling from a thread without a synchronization context throws. If the
            // scan faults, it is reported as not finding the HIs.
            ScanForHIsAsync().ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion && t.Result)
                {
                    logger.Trace("HIs found");
                    SM.Evaluate(this, "ScanningSucceeded", true);
                }
                else
                {
                    logger.Trace("HIs not found");
                    SM.Evaluate(this, "ScanningFailed", true);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Handles the DisplayHearingAidsFound action which displays the you are connected screen
        /// </summary>
        public virtual void DisplayHearingAidsFound()
        {
            VerifyCanPerformOperations();
            IsDisplayingReadyCheck = false;
            Footer.ButtonList.Clear();
            Page.Reload(CreateHearingAidsFoundElements());

            // Shows the found screen for 5 seconds before advancing. The delay cannot be
            // cancelled, so it still fires Evaluate if the flow has moved on or the instance was
            // disposed meanwhile.
            Task.Delay(5000).ContinueWith(t =>
            {
                return SM.Evaluate(this, "RebootCompleted", true);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Handles the DisplaySuccessReadyCheck action which starts the ready check list
        /// </summary>
        public virtual async Task DisplaySuccessReadyCheck()
        {
            this.VerifyCanPerformOperations();

            // Add slight delay to work around possible platform redraw issue
            await Task.Delay(200);
            this.PerformReadyCheck();
        }

        /// <summary>
        /// Handles the DisplayFailureReadyCheck action which starts the ready check list
        /// </summary>
        public virtual async Task DisplayFailureReadyCheck()
        {
            this.VerifyCanPerformOperations();

            // Add slight delay to work around possible platform redraw issue
            await Task.Delay(200);
            this.PerformReadyCheck();
        }

        /// <summary>
        /// Handles the IncrementFailureCount action which tracks how many times this operation has occurred
        /// </summary>
        public virtual void IncrementFailureCount()
        {
            this.VerifyCanPerformOperations();
            // Only counts failures. Whether another attempt is allowed is decided from CanRetry.
            this.CurrentNumberOfRetries++;
        }

        /// <summary>
        /// Handles the ReportSucceeded action which provides information back to the system
        /// </summary>
        public virtual void ReportSucceeded()
        {
            this.VerifyCanPerformOperations();
        }

        /// <summary>
        /// Handles the ReportCancelled action which provides information back to the system
        /// </summary>
        public virtual void ReportCancelled()
        {
            this.VerifyCanPerformOperations();
        }

        /// <summary>
        /// Handles the ReportFailed action which provides information back to the system
        /// </summary>
        public virtual void ReportFailed()
        {
            this.VerifyCanPerformOperations();
        }

        /// <summary>
        /// Handles the DisplayConfirmCancelReadyCheck action which shows a dialog asking if the user really wanted to cancel
        /// </summary>
        public virtual void DisplayConfirmCancelReadyCheck()
        {
            this.VerifyCanPerformOperations();
            // Marks the ready check as still shown so returning from the dialog keeps the existing
            // list instead of creating a new one.
            this.IsDisplayingReadyCheck = true;
            this.DisplayCancelConfirmation(this.CancelDialogMessage);
        }

        /// <summary>
        /// Handles the DisplayConfirmCancelSuccessReadyCheck action which shows a dialog asking if the user really wanted to cancel
        /// </summary>
        public virtual void DisplayConfirmCancelSuccessReadyCheck()
        {
            this.VerifyCanPerformOperations();
            this.IsDisplayingReadyCheck = true;
            this.DisplayCancelConfirmation(this.CancelDialogMessage);
        }

        /// <summary>
        /// Handles the DisplayConfirmCancelReboot action which shows a dialog asking if the user really wanted to cancel
        /// </summary>
        public virtual void DisplayConfirmCancelReboot()
        {
            this.VerifyCanPerformOperations();
            // The flag is left unchanged here because the reboot screens are not the ready check.
            this.DisplayCancelConfirmation(this.CancelDialogMessage);
        }

        /// <summary>
        /// Every state machine action must call this first: it throws ObjectDisposedException after
        /// Dispose and InvalidOperationException while Page is null.
        /// </summary>
        protected void VerifyCanPerformOperations()
        {
            this.VerifyNotDisposed();
            this.VerifyHasPage();
        }

        protected void VerifyNotDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName, "The instance has been disposed and cannot be used");
            }
        }

        protected void VerifyHasPage()
        {
            if (Page == null)
            {
                throw new InvalidOperationException("This instance cannot perform operations when Page is set to null");
            }
        }

        protected IEnumerable<PageElementViewModel> CreateIntroElements()
        {
            // The single texts are used when fewer than two instruments are paired.
            var captionText = PairedHiCount < 2 ? new StringsIds("RFUInstallationResumeLabelRestartHaSingle") : new StringsIds("RFUInstallationResumeLabelRestartHA");
            var subTitle = PairedHiCount < 2 ? new StringsIds("RFUInstallationResumeRestartHearingAidSingle") : new StringsIds("RFUInstallationResumeRestartHearingAids");
            foreach (var element in this.CreateTitleElement(new StringsIds("RemoteOptimizationRFXInstallationLabelTitleInstallUpdateWentWrong"), subTitle))
            {
                yield return element;
            }

            yield return new RebootAnimationPageElementViewModel()
            {
                CardColor = SharedThemeManager.LightTheme.Background,
                VideoClip = this.RebootVideo,
            };

            yield return CreateSpace(HeaderSpaceBackgroundColor, 16);
            yield return new ParagraphPageElementViewModel(captionText, CenteredCaptionHeader)
            {
                BackgroundColor = SharedThemeManager.LightTheme.Background,
            };

            yield return CreateSpace(SharedThemeManager.LightTheme.Background, 16);
        }

        private IEnumerable<PageElementViewModel> CreateWaitingForHearingAidsElements()
        {
            var message = this.PairedHiCount < 2 ? new StringsIds("RFUInstallationResumeTextWaitingSingle") : new StringsIds("RFUInstallationResumeTextWaiting");
            var header = (this.PairedHiCount < 2) ? new StringsIds("GCConnecting3BHeaderSingle") : new StringsIds("GCConnecting3BHeader");
            foreach (var element in this.CreateTitleElement(new StringsIds("RemoteOptimizationRFXInstallationLabelTitleInstallUpdateWentWrong"), message))
            {
                yield return element;
            }

            yield return new CardImagePageElementViewModel()
            {
                Image = new IconViewModel()
                {
                    IconName = "atrusted_animation00",
                    NormalColor = GNColor.Empty
                },
                CardColor = SharedThemeManager.LightTheme.Background
            };

            yield return new ParagraphPageElementViewModel(header, CenteredCaptionHeader)
            {
                BackgroundColor = SharedThemeManager.LightTheme.Background
            };

            yield return new AnimatedSpinnerPageElementViewModel();
        }

        private IEnumerable<PageElementViewModel> CreateHearingAidsFoundElements()
        {
            var message = this.PairedHiCount < 2 ? new StringsIds("RFUInstallationResumeLabelHAIFoundSingle") : new StringsIds("RFUInstallationResumeLabelHAIFound");
            foreach (var element in this.CreateTitleElement(new StringsIds("RemoteOptimizationRFXInstallationLabelTitleInstallUpdateWentWrong"), message))
            {
                yield return element;
            }

            yield return new CardImagePageElementViewModel()
            {
                Image = new IconViewModel()
                {
                    IconName = "pairing_found01",
                    NormalColor = GNColor.Empty
                },
                CardColor = SharedThemeManager.LightTheme.Background
            };

            yield return new ParagraphPageElementViewModel(new StringsIds("RFUInstallationFailedRestart"), CenteredCaptionHeader)
            {
                BackgroundColor = SharedThemeManager.LightTheme.Background
            };

            yield return new AnimatedSpinnerPageElementViewModel();
        }

        protected IEnumerable<PageElementViewModel> CreateTitleElement(StringsIds title, StringsIds subTitle = null)
        {
            // Empty header rows act as vertical padding above and below the title.
            yield return MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds());
            yield return MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds());
            yield return MessagePageElementViewModel.CreateHeaderWithText(title);
            yield return MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds());
            // The subtitle and the blank row above it are skipped when the subtitle is null or its
            // text is blank.
            if (subTitle != null && !string.IsNullOrWhiteSpace(subTitle.Text))
            {
                yield return MessagePageElementViewModel.CreateDefaultCenteredWithText(new StringsIds());
                yield return MessagePageElementViewModel.CreateDefaultCenteredWithText(subTitle);
            }
        }

        private static PageElementViewModel CreateSpace(GNColor background, float height)
        {
            return new DividerPageElementViewModel()
            {
                BackgroundColor = background,
                Height = height,
                IndentationLevel = -1.0f
            };
        }

        protected ToolbarButtonViewModel CreateCancelButton(string eventName)
        {
            return new ToolbarButtonViewModel()
            {
                ButtonType = ToolbarButtonType.Cancel,
                Click = new SimplePageButtonCommand(obj =>
                {
                    this.SM.Evaluate(this, eventName, true);
                }, obj => { return true; }),
                HorizontalAlignment = Alignment.Right,
                Icon = new IconViewModel() { IconName = "icon_close_m", NormalColor = SharedThemeManager.LightTheme.Element },
                IconHorizontalAlignment = Alignment.Center
            };
        }

        protected ToolbarButtonViewModel CreateToolbarButton(StringsIds text, string eventName)
        {
            return new ToolbarButtonViewModel()
            {
                ButtonType = ToolbarButtonType.Standard,
                HorizontalAlignment = Alignment.Center,
                Click = new SimplePageButtonCommand(obj =>
                {
                    this.SM.Evaluate(this, eventName, true);
                }, obj => { return true; }),
                Label = new LabelViewModel
                {
                    Text = text,
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveCenter
                }
            };
        }

        protected async Task<bool> ScanForHIsAsync()
        {
            // The initial 2 second wait gives the instruments time to drop and begin reconnecting
            // before polling starts.
            await Task.Delay(TimeSpan.FromSeconds(2.0));

            Model.IHearingModel hm = Mvx.GetSingleton<Model.IHearingModel>();
            // Polls once a second for up to 60 seconds, so about 62 seconds in total before
            // reporting failure. A connection made after the last poll but before the timeout is
            // not seen.
            var timeout = TimeSpan.FromSeconds(60.0);
            Stopwatch watch = new Stopwatch();
            watch.Start();
            while (timeout > watch.Elapsed)
            {
                if (hm.CurrentHearingSystem.HearingSystemFullyConnected())
                {
                    return true;
                }
                await Task.Delay(TimeSpan.FromSeconds(1.0));
            }
            return false;
        }

        protected void PerformReadyCheck()
        {
            if (this.IsDisplayingReadyCheck)
            {
                logger.Trace("Skipping displaying the ready check, it is already being shown");
                return;
            }

            // Both the completion callback and the cancel button report ReadyCheckCancelled, so
            // either path leads to the same transition.
            this.ReadyCheck = new ReadyCheckListViewModel(this.Footer, () => 
            {
                this.SM.Evaluate(this, "ReadyCheckSucceeded", true);
            }, this.Page.PageElements, () =>
            {
                this.SM.Evaluate(this, "ReadyCheckCancelled", true);
            })
            {
                CancelButtonCommand = new SimplePageButtonCommand(obj =>
                {
                    this.SM.Evaluate(this, "ReadyCheckCancelled", true);
                }, (arg) =>
                {
                    return true;
                })
            };
            this.ReadyCheck.Refresh();
        }

        protected virtual void DisplayCancelConfirmation(StringsIds message)
        {
            // The button commands set the flag and the dialog's close callback reads it, so a
            // command has to run before the callback for the chosen event to be sent. If the
            // dialog closes without a button, CancelAborted is sent.
            bool cancel = false;
            Action<DialogViewModel> callback = dlg =>
            {
                if (cancel)
                {
                    this.SM.Evaluate(this, "CancelConfirmed", true);
                }
                else
                {
                    this.SM.Evaluate(this, "CancelAborted", true);
                }
            };

            MvxCommand leftButtonCommand = new MvxCommand(() => cancel = true);
            MvxCommand rightButtonCommand = new MvxCommand(() => cancel = false);
            var buttons = new List<DialogButtonViewModel>()
            {
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("RFXInstallationErrorAbortNotificationConfirmButtonText"), leftButtonCommand, isCloseButton: true),
                DialogViewModelInitArguments.CreateBoldButton(new StringsIds("RFXInstallationErrorAbortNotificationDeclineButtonText"), rightButtonCommand, isCloseButton: true),
            };

            DialogViewModel.ShowDialog(new StringsIds("RFXInstallationErrorAbortNotificationTitle"), message, buttons, isChecked: false, completionHandler: callback, androidDismiss: false, orientation: GNOrientation.Horizontal, uitestid: UITestIDs.DialogBoxHiInstallationAbort);
        }

        /// <summary>
        /// Disposes of the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to true we are disposing of this instance.</param>
        protected void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            // Set before releasing members so a repeated or reentrant Dispose returns at once.
            isDisposed = true;
            if (disposing)
            {
                // Managed members are touched only on explicit disposal, never from the finalizer.
                // Clearing ReadyCheck disposes the current list through the setter.
                this.Page = null;
                this.ReadyCheck = null;
            }
        }

        public void Dispose()
        {
            // Suppressing finalization before cleanup means that even if cleanup throws, the
            // finalizer will not run Dispose again.
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        ~RebootNeededInstance()
        {
            this.Dispose(false);
        }
    }
}
