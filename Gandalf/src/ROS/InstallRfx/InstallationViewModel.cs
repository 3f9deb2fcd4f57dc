/*
 * Runs the page that installs a remote fine-tuning package, or rolls one back, on the paired
 * hearing instruments, and shows its progress, retry and failure states. OnItemsCreatedAsync
 * starts either a simulated progress run in demo mode or InstallRft. InstallRft checks the paired
 * instrument count, builds one package per ear and applies them in parallel under a shared
 * cancellation token. It then runs deferred post actions, waits for reconnection and batch
 * updates, and records the new status in the cloud and the local cache. Failures go through
 * ShowException, which counts attempts and offers a retry through a ready check and a reboot state
 * machine that call InstallRft again; it may also queue a cloud failure report that
 * NavigationWillOccur sends. Apply progress fills 0–50 of one status bar and reconnect progress
 * fills 50–100.
 */
namespace Gandalf.ROS.InstallRfx {
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;

using global::Common.Logging;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.EntryFlow.Elements;
using Model;
using Cloud;
using Cloud.Extensions;
using HearingInstrumentInfo = Cloud.HearingInstrumentInfo;
using Newtonsoft.Json;
using CyveZo.App.Tracking.Gandalf.Extensions;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using global::Common;
using Gandalf.NavigationFlow;
using Resources;

#endregion

[NavigationFlow(true)]
public class InstallationViewModel : RfxPageViewModel {
    private static readonly ILogger logger = LogProvider.LogManager.GetLogger<InstallationViewModel>();
    /// <summary>
    /// Scales both apply progress and reconnect progress to half of the bar: an apply report of 0.6
    /// gives 0.6 × 0.5 × 100 = 30, and a reconnect at 40 gives 50 + 20 = 70.
    /// </summary>
    private const double BootProgressFactor = 0.5;
    /// <summary>
    /// Starting value of the reconnect half of the status bar, set when WaitForReconnect begins.
    /// </summary>
    private const int BootProgressOffset = 50;
    /// <summary>
    /// ShowException offers a retry while the failure count is at most this value; the fourth
    /// failure on this page shows the final error instead.
    /// </summary>
    private const int MaxFailureCount = 3;


    /// <summary>
    /// Reboot step used after a ready check. On success it reruns InstallRft with the stored data;
    /// on cancel or failure it shows the final install error with neither retry nor cancel.
    /// InstallVM and InstallData must be set before the state machine reports, which
    /// RebootAndContinueAsync does in its object initializer.
    /// </summary>
    public class RftRebootNeededInstance : RebootNeededInstance {
        public RftRebootNeededInstance(RebootNeededStateMachine sm, string rftId, HearingInstrumentInfo hiLeft, HearingInstrumentInfo hiRight) : base(sm)
        {
            this.hiRight = hiRight;
            this.hiLeft = hiLeft;
            this.rftId = rftId;
        }

        private readonly string rftId;
        private readonly HearingInstrumentInfo hiLeft;
        private readonly HearingInstrumentInfo hiRight;

        public InstallationViewModel InstallVM { get; set; }
        public RftInstallationData InstallData { get; set; }

        /// <summary>
        /// async void, so an exception from the rerun of InstallRft does not reach whatever called
        /// ReportSucceeded.
        /// </summary>
        public override async void ReportSucceeded() {
            base.ReportSucceeded();
            await InstallVM.InstallRft(InstallData);
        }

        /// <summary>
        /// allowRetry false sends ShowException straight to its final-error branch; the debug
        /// appendix tells this case apart from the failed reboot.
        /// </summary>
        public override void ReportCancelled() {
            base.ReportCancelled();
            InstallVM.ShowException(
                new StringsIds(StringsIds.RemoteOptimizationRFXInstallationLabelTitleInstallUpdateWentWrong),
                new StringsIds(StringsIds.RemoteOptimizationRFXInstallationLabelThereWasAProblemInstalling),
                new StringsIds(StringsIds.ROSRftInstallationFailedTitleLabel),
                InstallVM.conDisplayHelper.InstallationFailedPleaseRestart,
                null,
                rftId,
                hiLeft,
                hiRight,
                allowRetry: false,
                allowCancel: false,
                showErrors: false,
                debugMessageAppendix: "User cancelled reboot");
        }
        public override void ReportFailed() {
            base.ReportFailed();
            InstallVM.ShowException(
                new StringsIds(StringsIds.RemoteOptimizationRFXInstallationLabelTitleInstallUpdateWentWrong),
                new StringsIds(StringsIds.RemoteOptimizationRFXInstallationLabelThereWasAProblemInstalling),
                new StringsIds(StringsIds.ROSRftInstallationFailedTitleLabel),
                InstallVM.conDisplayHelper.InstallationFailedPleaseRestart,
                null,
                rftId,
                hiLeft,
                hiRight,
                allowRetry: false,
                allowCancel: false,
                showErrors: false,
                debugMessageAppendix: "RFT reboot failed");
        }

        /// <summary>
        /// Body text for the state machine's cancel confirmation, the same string the ready check's
        /// abort dialog uses.
        /// </summary>
        protected override StringsIds CancelDialogMessage => new StringsIds(StringsIds.RFTInstallationErrorAbortNotificationBody);
    }


    /// <summary>
    /// Incremented by every ShowException call and never reset, so reruns of InstallRft share one
    /// budget of MaxFailureCount.
    /// </summary>
    private int currentFailureCount = 0;
    /// <summary>
    /// Kept so that a new retry or close button replaces the previous one instead of adding a
    /// second.
    /// </summary>
    private ToolbarButtonViewModel retryBtn;
    private ToolbarButtonViewModel closeBtn;
    /// <summary>
    /// One status bar reused by the apply, reconnect and error views. It starts with errors hidden,
    /// and each ShowException call sets HideErrors again.
    /// </summary>
    Gandalf.ViewModels.Common.Pages.ConnectionProgressViewModel rfxConnectionProgressViewModel = new Gandalf.ViewModels.Common.Pages.ConnectionProgressViewModel(true, false) {
        HideErrors = true
    };
    ErrorDisplayHelper conDisplayHelper = new ErrorDisplayHelper();
    /// <summary>
    /// Pending cloud failure report. ShowException arms it on the first reportable failure and
    /// NavigationWillOccur runs it; success or a non-reporting error clears it.
    /// </summary>
    Action reportFailureAction;
    /// <summary>
    /// Combines one reporter per ear. It is created at the start of each InstallRft and disposed in
    /// its finally block, so it is null between runs.
    /// </summary>
    CompositeProgressReporter<double> progressReporter;
    /// <summary>
    /// Set when the paired-instrument check fails, so the next InstallRft call waits
    /// retryDelayInSeconds before checking again.
    /// </summary>
    private volatile bool delayRetry = false;
    private const int retryDelayInSeconds = 5; 

    private ReadyCheckListViewModel readyCheck;
    /// <summary>
    /// Replacing the ready check disposes the previous one unless the same instance is set again;
    /// setting null disposes the current one, as ResetElements does.
    /// </summary>
    private ReadyCheckListViewModel ReadyCheck {
        get => readyCheck;
        set {
            if (readyCheck != null && readyCheck != value) {
                readyCheck.Dispose();
            }
            readyCheck = value;
        }
    }
    private RebootNeededStateMachine rebootStateMachine;
    private RebootNeededInstance rebootNeededInstance;

    /// <summary>
    /// Removes the default footer buttons and back navigation for the whole install. BeginApplyRft
    /// here is paired with EndApplyRft in NavigationWillOccur.
    /// </summary>
    public InstallationViewModel() {
        Footer.ButtonList.Clear();
        HidesBackNavigation = true;
        rfxConnectionProgressViewModel.ConnectionStatus.EnableCheckMark = false;
        this.conDisplayHelper.UpdateProgressDisplay(rfxConnectionProgressViewModel);
        ROSCacheHelper.BeginApplyRft();
    }

    /// <summary>
    /// async void override: the install starts after the items exist, and its exceptions are not
    /// returned to the caller.
    /// </summary>
    protected override async void OnItemsCreatedAsync() {
        base.OnItemsCreatedAsync();

        if (IsInDemoMode) {
            this.RunSimulation();
        } else {
            await this.RunInstallation(StateData.InstallData);
        }
    }

    /// <summary>
    /// Default page content; ResetElements loads it again at the start of every InstallRft and
    /// simulation run.
    /// </summary>
    protected override Task<PageElementViewModel[]> CreateItems() => Task.FromResult(
        new PageElementViewModel[]
        {
            MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
            MessagePageElementViewModel.CreateHeaderWithText(new StringsIds(StringsIds.RemoteOptimizationRFXInstallationLabelInstallUpdatePleaseWait)),
            MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds(StringsIds.RemoteOptimizationRFXInstallationLabelInstallUpdateNextStep)),
            MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds())
        }
    );

    /// <summary>
    /// Finds the registered instrument whose HIID matches and gives it its own reporter inside the
    /// composite one. It then starts the apply call with the shared token, so a cancel from
    /// WhenAllOrError reaches every ear. First throws when no registered instrument matches.
    /// </summary>
    private void AddApplyPackageTask(HearingInstrumentInfo hiInfo, RFXPackageInfo pkg, List<Task> applyRftTasks, System.Threading.CancellationToken token)
    {
        var hi = CloudManager.CurrentRegistrationInfo.HearingInstruments.First(x => x.Info.HIID.CompareTo(hiInfo.HIID) == 0);
        var reporter = new ProgressReporter<double>();
        progressReporter.ProgressReporters.Add(reporter);
        applyRftTasks.Add(hi.ApplyRemoteFineTuningPackageAsync(pkg.AuthenticationData, pkg.PayloadData, reporter, token));
    }

    private async Task RunInstallation(RftInstallationData data) {
        await this.InstallRft(data);
    }

    private async Task InstallRft(RftInstallationData data) {
        // Each call gets a fresh token source, so a cancel left from an earlier attempt does not
        // affect a rerun.
        var installRftCts = new CancellationTokenSource();

        await this.ResetElements();

        // Subscribed before any apply task starts, so the first progress reports reach the status
        // bar; the finally block unsubscribes.
        progressReporter = new CompositeProgressReporter<double>();
        progressReporter.ProgressChanged += this.ProgressReporter_ProgressChanged;

        try {
            var rftId = data.RFXInfo.RFTID;

            this.Footer.ButtonList.Clear();

            var message = this.StateData.Action == PageViewModelAction.Apply ? Resources.Strings.ROSRFTApplyingRftLabel : Resources.Strings.ROSRollbackInProgressLabel;

            MessagePageElementViewModel notificationInstructions = MessagePageElementViewModel.CreateDefaultCenteredWithText(new StringsIds());
            notificationInstructions.Message.FontStyle = notificationInstructions.Message.FontStyle.Bolded();
            MessagePageElementViewModel updatingInstructions = MessagePageElementViewModel.CreateDefaultCenteredWithText(new StringsIds());
            this.conDisplayHelper.UpdateProgressDisplay(rfxConnectionProgressViewModel, null, true);
            this.AddElements(rfxConnectionProgressViewModel, notificationInstructions, updatingInstructions);
            var status = this.rfxConnectionProgressViewModel.ConnectionStatus;
            // ProgressReporter_ProgressChanged never lowers Progress, so without this reset a
            // rerun would start from the previous attempt's value.
            status.Progress = 0;
            RosStylingHelper.UpdateStatusText(status);
            status.DisplayProgress = true;

            var applyRftTasks = new List<Task>();
            var postActionTasks = new List<Task>();
            // Either side may be null when only one instrument is fitted. Null entries are skipped
            // when building packages and are left out of the count in VerifyConnectedHIs.
            var hiLeft = CloudManager.CurrentRegistrationInfo.HILeftInfo;
            var hiRight = CloudManager.CurrentRegistrationInfo.HIRightInfo;
            var hiArray = new HearingInstrumentInfo[] { hiLeft, hiRight };

            // Retry path: builds a ready check whose completion starts the reboot state machine,
            // and RftRebootNeededInstance.ReportSucceeded then calls InstallRft again. The ready
            // check's cancel button opens the abort confirmation.
            var retryAction = new Action(async () => {
                ReadyCheck = new ReadyCheckListViewModel(
                    Footer,
                    async () => await RebootAndContinueAsync(data, rftId, hiLeft, hiRight),
                    Elements,
                    null) {
                    CancelButtonCommand = CreateCancelReadyCheckCommand(rftId, hiLeft, hiRight)
                };
                ReadyCheck.Refresh();
            });

            // Only a failed instrument-count check sets this flag, so the 5 s wait (5 × 1000 ms)
            // applies only to the attempt that follows such a failure. The flag is cleared before
            // waiting.
            if (delayRetry)
            {
                delayRetry = false;
                await Task.Delay(retryDelayInSeconds * 1000);
            }

            var hm = Mvx.GetSingleton<IHearingModel>();
            // The number of paired instruments must equal the number of non-null ears before any
            // package is built. On a mismatch the error is shown with cancel allowed, and
            // reportError false drops any armed cloud report.
            var verification = VerifyConnectedHIs(hm, hiArray);
            if (verification != null) {

                delayRetry = true;
                ShowException(verification?.Header, verification?.Message, verification?.FinalErrorHeader, verification?.FinalErrorMessage, retryAction, rftId, hiLeft, hiRight, allowRetry: false, allowCancel: true, showErrors: true, debugMessageAppendix: null, reportError: false);
                return;
            }

            // Demo mode replaces the apply calls with a single 1.5 s delay. No per-ear reporter is
            // added, so the bar stays at 0 during this phase.
            if (IsInDemoMode) {
                applyRftTasks.Add(Task.Run(async () => await Task.Delay(1500)));
            } else {
                foreach (var hiInfo in hiArray.Where(x=>x!=null)) {
                    logger.Trace("Creating package for hi – {0}", new LogArgumentDeferred(() => JsonConvert.SerializeObject(hiInfo)));

                    RFXPackageInfo pkg = null;
                    // A package error is logged and then handled the same way as a missing
                    // package.
                    try {
                        pkg = await CreatePackage(data, hiInfo, postActionTasks);
                    } catch (Exception ex) {
                        logger.Error(ex, "Failed to create packages with exception");
                    }

                    // A missing package for either ear ends the whole attempt before any apply
                    // task for the remaining ear is created. Apply tasks already created for an
                    // earlier ear have started by now; they are cancelled and not awaited.
                    if (pkg != null) {
                        AddApplyPackageTask(hiInfo, pkg, applyRftTasks, installRftCts.Token);
                    } else {
                        logger.Trace("WARNING: No package found for hi {0}", new LogArgumentDeferred(() => JsonConvert.SerializeObject(hiInfo)));
                        installRftCts.Cancel();
                        ShowException(null, null, new StringsIds(StringsIds.ROSRftInstallationFailedTitleLabel), conDisplayHelper.InstallationFailedPleaseRestart, retryAction, rftId, hiLeft, hiRight, allowRetry: false, allowCancel: true, showErrors: false, debugMessageAppendix: null, reportError: true);
                        AddCloseButton();
                        return;
                    }
                }
            }

            // When one hi fails, WhenAllOrError will cancel the cancellation token, notifying other threads to terminate
            var resultTask = WhenAllOrError<Task[]>(installRftCts, applyRftTasks.ToArray());
            try {
                await resultTask;
            } catch (Exception) {
                //exception is shown afterwards with decoration
            }



            // The exception from the await is ignored above. The outcome is read from the task's
            // Exception or cancellation instead, so failure handling happens in one place.
            if (resultTask.Exception != null || resultTask.IsCanceled) {
                var showRetryBtn = true;
                var showCancelButton = true;

                if (showRetryBtn) {
                    var hisElements = CloudManager.CurrentRegistrationInfo.HearingInstrumentInfos.ToArray();
                    var result = VerifyConnectedHIs(hm, hisElements);
                    showCancelButton = result == null && (resultTask.Exception?.InnerExceptions.Count ?? 0) == hisElements.Length; // Allow cancel only when all ear tasks have failed
                }

                // Retry is offered here, so ShowException adds a retry button until the failure
                // count passes MaxFailureCount. The first inner exception's message goes into the
                // debug appendix.
                ShowException(
                   new StringsIds(StringsIds.RemoteOptimizationRFXInstallationLabelTitleInstallUpdateWentWrong),
                   new StringsIds(StringsIds.RemoteOptimizationRFXInstallationLabelThereWasAProblemInstalling),
                   new StringsIds(StringsIds.ROSRftInstallationFailedTitleLabel),
                   conDisplayHelper.InstallationFailedPleaseRestartHiAndTryLaterMessage,
                   retryAction,
                   rftId,
                   hiLeft,
                   hiRight,
                   showRetryBtn,
                   showCancelButton,
                    showErrors: false,
                    debugMessageAppendix: resultTask.Exception?.InnerException?.Message
                   );
                return;
            }

            // Every ear applied, so a retry button left over from an earlier failure is removed.
            if (retryBtn != null) {
                this.Footer.ButtonList.Remove(this.retryBtn);
            }

            //Run post actions. Ideally we would only run ones that succeed, but that would require more logic.
            var arr = new Task[postActionTasks.Count];
            // CreatePackage creates the post action tasks unstarted, and RunIt starts each one, so
            // they run only after every ear applied successfully.
            for (int i = 0; i < arr.Length; i++) {
                arr[i] = RunIt(postActionTasks[i]);
            }
            var postActionsTask = Task.WhenAll(arr);
            try {
                await postActionsTask;
            } catch (Exception) {
            }
            // A failing post action shows the restored-failure message with the default
            // allowRetry, so retry stays available within the failure budget.
            if (postActionsTask.Exception != null) {
                ShowException(null, new StringsIds(StringsIds.ROSRftInstallationFailedAndRestoredMessageLabel), null, null, retryAction, rftId, hiLeft, hiRight);
                return;
            }


            try {
                // The instruments reconnect after applying, and this must finish within one
                // minute. A timeout ends with a close button and a reported failure.
                await this.WaitForReconnect(TimeSpan.FromMinutes(1));
            } catch (Exception) {
                ShowException(null, null, new StringsIds(StringsIds.ROSRftInstallationFailedTitleLabel), conDisplayHelper.InstallationFailedAndRestoredMessage, null, rftId, hiLeft, hiRight, allowRetry: false, allowCancel: true, showErrors: false, debugMessageAppendix: null, reportError: true);
                AddCloseButton();
                return;
            }

            // From here the install counts as done, so leaving the page no longer sends a failure
            // report to the cloud.
            this.reportFailureAction = null;

            // Waits until no connected instrument is still batch updating before writing the final
            // status.
            await this.WaitWhileBatchUpdating();

            // Set status to applied
            await this.UpdateRftStatus(data, hiLeft, hiRight);
            this.AddCloseButton();

            ShowSuccess();

        } finally {
            // Runs on every exit path, including the early returns after errors, so each attempt
            // releases its reporter and starts favorites monitoring again.
            progressReporter.ProgressChanged -= this.ProgressReporter_ProgressChanged;
            progressReporter.Dispose();
            progressReporter = null;

            Mvx.GetSingleton<Favorites.FavoriteManager>().StartupFavoritesMonitoring();
        }
    }


    /// <summary>
    /// Navigates to the success page with the same flow id and action and logs the tracking event;
    /// the demo simulation ends here too.
    /// </summary>
    private void ShowSuccess()
    {
        ShowViewModel<RftSuccessViewModel>(new PageViewModelInitArguments
        {
            FlowId = this.StateData.Id,
            InstallAction = this.StateData.Action
        });

        Tracker.RSREvent().FineTuningInstalled(GetStateDataAction(), "Installation Complete", "Success", "N/A");
    }

    /// <summary>
    /// Always executable; opens the abort confirmation with the ids its error page needs.
    /// </summary>
    private IMvxCommand CreateCancelReadyCheckCommand(string rftId, HearingInstrumentInfo hiLeft, HearingInstrumentInfo hiRight) {
        return new SimplePageButtonCommand(obj => {
            logger.Trace("User cancelled the ready check");
            this.DisplayCancelConfirmation(rftId, hiLeft, hiRight) ;

        }, arg => true);
    }

    /// <summary>
    /// Continuations are attached and awaited one task at a time in array order, so a task's fault
    /// or cancel is acted on once the tasks before it have finished. The first fault or cancel wins
    /// through the TrySet calls and cancels the shared token. TResult only types the completion
    /// source.
    /// </summary>
    private async Task WhenAllOrError<TResult>(CancellationTokenSource cts, params Task[] tasks) {
        var killWork = new TaskCompletionSource<TResult[]>();
        foreach (var task in tasks) {
            await task.ContinueWith(ant => {
                if (ant.IsCanceled) {
                    killWork.TrySetCanceled();
                    cts.Cancel();
                    return;
                }
                if (ant.IsFaulted) {
                    killWork.TrySetException(ant.Exception.InnerException);
                    cts.Cancel();
                }
            });
        }
        // The outer await picks whichever finishes first, killWork or WhenAll, and the inner await
        // rethrows that task's exception or cancellation. If the first ear faults, for example,
        // its inner exception is what InstallRft sees.
        await await Task.WhenAny(killWork.Task, Task.WhenAll(tasks));
    }

    /// <summary>
    /// Task.Yield hands control back to the loop before the action runs. RunSynchronously needs a
    /// task that has not been started, which the new Task calls in CreatePackage provide.
    /// </summary>
    private async Task RunIt(Task task) {
        await Task.Yield();
        task.RunSynchronously();
    }

    private void ShowMessage(StringsIds msg, StringsIds subMsg = null) {
        Elements.Reload(new PageElementViewModel[] {
            MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),
            MessagePageElementViewModel.CreateCaptionHeaderWithText(msg),
            MessagePageElementViewModel.CreateHeaderMessageWithText(subMsg),
            rfxConnectionProgressViewModel
        });
    }

    #region Private methods
    /// <summary>
    /// The confirm and decline commands set a shared flag that the dialog's result callback reads.
    /// Only confirming ends the flow with the final error, with no retry or cancel; declining makes
    /// the callback do nothing.
    /// </summary>
    private void DisplayCancelConfirmation(string rftId, HearingInstrumentInfo hiLeft, HearingInstrumentInfo hiRight) {
        var cancel = false;

        var resultCallback = new Action<DialogViewModel>(dlg => {
            if (cancel) {
                ShowException(
                   new StringsIds(StringsIds.RemoteOptimizationRFXInstallationLabelTitleInstallUpdateWentWrong),
                   new StringsIds(StringsIds.RemoteOptimizationRFXInstallationLabelThereWasAProblemInstalling),
                   new StringsIds(StringsIds.ROSRftInstallationFailedTitleLabel),
                   conDisplayHelper.InstallationFailedPleaseRestart,
                   null,
                   rftId,
                   hiLeft,
                   hiRight,
                   allowRetry: false,
                   allowCancel: false,
                   debugMessageAppendix: "User cancelled ready check"
                  );
            }
        });

        var okCommand = new MvxCommand(() => {
            cancel = true;
        });
        var cancelCommand = new MvxCommand(() => {
            cancel = false;
        });


        var buttons = new List<DialogButtonViewModel>{
            DialogViewModelInitArguments.CreateDefaultButton(new StringsIds(StringsIds.RFXInstallationErrorAbortNotificationConfirmButtonText), okCommand),
            DialogViewModelInitArguments.CreateBoldButton(new StringsIds(StringsIds.RFXInstallationErrorAbortNotificationDeclineButtonText), cancelCommand)
        };

        DialogViewModel.ShowDialog(
            new StringsIds(StringsIds.RFXInstallationErrorAbortNotificationTitle),
            new StringsIds(StringsIds.RFTInstallationErrorAbortNotificationBody),
            buttons,
            float.NaN,
            DialogPlacement.NotSet,
            null,
            false,
            resultCallback,
            false,
            GNOrientation.Horizontal,
            UITestIDs.DialogBoxHiInstallationAbort);
    }

    /// <summary>
    /// Sends the pending failure report, if one is armed, before leaving, then ends the ApplyRft
    /// session begun in the constructor.
    /// </summary>
    protected override void NavigationWillOccur() {
        base.NavigationWillOccur();

        if (this.reportFailureAction != null) {
            this.reportFailureAction.Invoke();
        }

        ROSCacheHelper.EndApplyRft();
    }

    /// <summary>
    /// Replaces all page elements and footer buttons with an error view. When no header is given,
    /// it uses the install or rollback failure title, chosen by StateData.Action, followed by a
    /// colon.
    /// </summary>
    private async void ShowException(
        StringsIds header,
        StringsIds message,
        StringsIds finalErrorHeader,
        StringsIds finalErrorMessage,
        Action retryAction,
        string rftId,
        HearingInstrumentInfo hiLeft,
        HearingInstrumentInfo hiRight,
        bool allowRetry = true,
        bool allowCancel = true,
        bool showErrors = false,
        string debugMessageAppendix = null,
        bool reportError = true) {

        rfxConnectionProgressViewModel.HideErrors = !showErrors;

        this.conDisplayHelper.UpdateProgressDisplay(rfxConnectionProgressViewModel, null, true);

        var msg = header ?? (this.StateData.Action == PageViewModelAction.Apply ? new StringsIds(StringsIds.ROSRftInstallationFailedTitleLabel) + ": " : new StringsIds(StringsIds.ROSRollbackFailedTitleLabel) + ": ");

        this.RemoveElements(this.Elements.ToArray());
        this.Footer.ButtonList.Clear();
        // Every call counts toward MaxFailureCount, including calls that allow no retry.
        currentFailureCount++;
        // Only the first failure arms the cloud report, and only when at least one ear is known;
        // later reportable failures keep the report already armed. The report runs on navigation,
        // not here.
        if (reportError && !IsInDemoMode && currentFailureCount == 1) {
            //if we have a valid hi so that we can report failure
            if (hiLeft != null || hiRight != null) {
                this.reportFailureAction = async () => {
                    logger.Trace("Install RFT failed. Updating cloud status.");
                    Tracker.RSREvent().FineTuningInstalled(GetStateDataAction(), "N/A", "Fail", ReadyCheck == null ? "Unknown" : ReadyCheck.GetReadyCheckReason());
                    try {
                        await CloudManager.RFT.SetRFTStatusAsync(rftId, Cloud.RFTStatus.ApplyingFailed);
                    } catch (Exception ex) {
                        logger.Error(ex, "Failed to update cloud status to failed.");
                    }
                };
            }
        }
        else if (!reportError) {
            reportFailureAction = null;
        }   

        // Final-error branch. With MaxFailureCount 3, calls one to three offer a retry and the
        // fourth call lands here; any call with allowRetry false lands here at once.
        if (!allowRetry || this.currentFailureCount > MaxFailureCount) {
            msg = finalErrorHeader ?? new StringsIds(StringsIds.ROSRftInstallationFailedTitleLabel);
            message = finalErrorMessage ?? new StringsIds(StringsIds.ROSRftInstallationFailedAndRestoredMessageLabel);
            if (retryBtn != null) {
                this.Footer.ButtonList.Remove(retryBtn);
            }

            // The progress display is replaced by a failure icon in the alert colour.
            rfxConnectionProgressViewModel.ConnectionStatus.DisplayProgress = false;
            rfxConnectionProgressViewModel.ConnectionStatus.CheckMark = new IconViewModel {
                IconName = "con_middle_fail",
                NormalColor = SharedThemeManager.LightTheme.Alert
            };
            rfxConnectionProgressViewModel.ConnectionStatus.Success = true;
            rfxConnectionProgressViewModel.ConnectionStatus.EnableCheckMark = true;

            AddCloseButton();
        } else {
            this.AddRetryButton(retryAction);
        }

        // Shown next to either the retry or the close button when the caller allows it.
        if (allowCancel) {
            var button = this.CreateCancelButton(Alignment.Right);
            this.Footer.AddButton(button);
        }

        // Rebuilt in a fixed order: spacer, header, message, spacer, then the status bar.
        AddElements(MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                                                MessagePageElementViewModel.CreateHeaderWithText(msg),
                                                    MessagePageElementViewModel.CreateHeaderMessageWithText(message),
                                                        MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                                                        rfxConnectionProgressViewModel);
    }

    /// <summary>
    /// Removes any previous retry button first, so the footer holds at most one; its command runs
    /// the retry action of the latest failure.
    /// </summary>
    private void AddRetryButton(Action retryAction) {
        if (this.retryBtn != null) {
            this.Footer.ButtonList.Remove(this.retryBtn);
        }

        var retryButtonCommand = new SimplePageButtonCommand(
           vm => {
               retryAction(); return;
           },
           vm => {
               return true;
           }
       );

        var label = this.CreateBoldButtonLabel(new StringsIds(StringsIds.RemoteOptimizationRFXInstallationRetryButtonText));
        this.retryBtn = this.CreateButton(retryButtonCommand, label, null, ToolbarButtonType.Standard, Alignment.Center, Alignment.Left);
        this.Footer.AddButton(this.retryBtn);
    }

    /// <summary>
    /// Moves the wizard to its last step when there is one, then replaces any previous close
    /// button.
    /// </summary>
    private void AddCloseButton() {
        //Cursor to last wizard step
        if (StateData?.Wizard != null)
            StateData.Wizard.CurrentStep = StateData.Wizard.Steps.Count-1;

        if (closeBtn != null) {
            Footer.ButtonList.Remove(closeBtn);
        }

        var closeButtonCommand = new SimplePageButtonCommand(
           vm => {
               // The launcher parent is read before CancelFlow and closed afterwards when it is
               // present.
               var parentVm = StateData.LauncherParent;
               Tracker.RSREvent().FineTuningInstalled(GetStateDataAction(), "Installation Complete", "Success", "N/A");
               CancelFlow();
               if (parentVm != null) {
                   base.Close(parentVm);
               }
           },
           vm => {
               return true;
           });

        var label = CreateBoldButtonLabel(new StringsIds(StringsIds.RemoteOptimizationRFXInstallationLabelCloseAfterInstall));
        closeBtn = CreateButton(closeButtonCommand, label, null, ToolbarButtonType.Standard, Alignment.Center, Alignment.Left);
        Footer.AddButton(closeBtn);
    }

    /// <summary>
    /// Post action for an install: stores this ear's latest dispenser and rollback packages in
    /// RftCache under its HIID string, together with the flow's RfxId. UpdateRftStatus adds the
    /// LastFittedId later.
    /// </summary>
    private void ApplyRftUpdatePostAction(RftInstallationData data, HearingInstrumentInfo hiInfo) {
        logger.Trace("Running ApplyRftPostAction");

        var rrbi = new RftRollBackInfo();
        rrbi.DispenserPackage = data.DetailsInfo.GetLatestDispenserPackageForHi(hiInfo.HIID);
        rrbi.RollbackPackage = data.DetailsInfo.GetLatestRollBackPackageForHi(hiInfo.HIID);
        rrbi.RftId = StateData.RfxId;
        rrbi.HIID = hiInfo.HIIDAsString;

        logger.Trace("Saving roll back info for {0} HIID {1}", hiInfo.EarSide, hiInfo.HIIDAsString);

        logger.Trace("DispenserPackage: {0}", rrbi.DispenserPackage != null ? "Yes" : "No");
        logger.Trace("RollbackPackage: {0}", rrbi.RollbackPackage != null ? "Yes" : "No");

        RftCache[hiInfo.HIIDAsString] = rrbi;
    }

    /// <summary>
    /// Returns the LastFittedId of the paired instrument whose HIID string matches, or null when
    /// none matches.
    /// </summary>
    private ulong? GetLastFittedId(HearingInstrumentInfo hiInfo) {
        var hih = Mvx.GetSingleton<IHearingModel>().CurrentHearingSystem;

        foreach (var x in hih.GetPairedHearingInstruments().Select(x=>x.ToInfo()))
        {
            if (x.HIIDAsString == hiInfo.HIIDAsString)
            {
                return x.LastFittedId;
            }
        }
        return null;
    }

    /// <summary>
    /// Chooses the package for one ear from StateData.Action and queues an unstarted post action
    /// that records what was applied. Returns null when a rollback is requested but no usable
    /// rollback info exists; InstallRft treats null as failure of the whole attempt.
    /// </summary>
    private async Task<RFXPackageInfo> CreatePackage(RftInstallationData data, HearingInstrumentInfo hiInfo, List<Task> postActionTasks) {
        RFXPackageInfo package = null;

        if (!data.RollBackData.TryGetValue(hiInfo.HIIDAsString, out var rollbackInfo)) {
            rollbackInfo = null;
        }

        // Rollback info is usable only when its LastFittedId equals the instrument's. A stored 42
        // against a current 43, or a stored null, discards it.
        if (rollbackInfo != null) {
            if (rollbackInfo.LastFittedId == null || rollbackInfo.LastFittedId.Value != hiInfo.LastFittedId) {
                rollbackInfo = null;
            }
        }

        switch(this.StateData.Action) {
            case PageViewModelAction.RollBack:
                if (rollbackInfo == null) {
                    logger.Trace("Found no rollback to previous info for {0} HIID {1}", hiInfo.EarSide, hiInfo.HIIDAsString);
                    return null;
                }
                package = rollbackInfo.RollbackPackage;

                // The rollback info is marked as rolled back only when post actions run, after
                // every ear applied.
                postActionTasks.Add(new Task(() => {
                    //Set applied package
                    rollbackInfo.AppliedPackage = RftRollBackAppliedPackage.Rollback; 
                }));
            break;
            case PageViewModelAction.RollBackDispenser:
                if (rollbackInfo == null) {
                    logger.Trace("Found no rollback to dispenser info for {0} HIID {1}", hiInfo.EarSide, hiInfo.HIIDAsString);
                    return null;
                }
                package = rollbackInfo.DispenserPackage;

                postActionTasks.Add(new Task(() => {
                    //Set applied package
                    rollbackInfo.AppliedPackage = RftRollBackAppliedPackage.Dispenser;
                }));   
            break;
            // Install path: takes the latest package for this HIID, and the post action saves
            // fresh rollback info for the ear.
            default:
                package = data.DetailsInfo.GetLatestPackageForHi(hiInfo.HIID);

                postActionTasks.Add(new Task(() => {
                    this.ApplyRftUpdatePostAction(data, hiInfo); 
                }));
            break;
        }

        logger.Trace("Created an install package for hi – HIID: \"{0}\", BTAddress: \"{1}\". Rollback info – RFTId: {2}", hiInfo.HIIDAsString, hiInfo.BluetoothAddress, rollbackInfo?.RftId);

        return package;
    }

    /// <summary>
    /// Waits until the current hearing system is fully connect or the specified timeout occurs
    /// </summary>
    /// <returns>A task that can be used to wait until the instruments are connected.</returns>
    private async Task WaitForReconnect(TimeSpan timeout) {
        var watch = new Stopwatch();

        var hm = Mvx.GetSingleton<IHearingModel>();

        watch.Start();
        var status = rfxConnectionProgressViewModel.ConnectionStatus;
        status.Progress = BootProgressOffset;

        // Polls every 100 ms and tracks the slowest paired instrument: a ConnectingProgress of 0.4
        // gives 40 × 0.5 = 20, so the bar shows 70. The bar only moves up.
        while (!hm.CurrentHearingSystem.HearingSystemFullyConnected() && watch.Elapsed < timeout) {
            var min = hm.CurrentHearingSystem.GetPairedHearingInstruments().Min(x => (x.ConnectingProgress * 100));
            var progress = BootProgressOffset + Convert.ToInt32((min) * BootProgressFactor);
            if(progress > status.Progress)
            {
                status.Progress = progress;
                logger.Trace("Rebooting, progress = {0}", status.Progress);
            }
            
            RosStylingHelper.UpdateStatusText(status);
            await Task.Delay(100);
        }

        // Checked again after the loop so that a timeout throws; InstallRft catches the exception
        // and shows the final error.
        if (!hm.CurrentHearingSystem.HearingSystemFullyConnected()) {
            throw new TimeoutException(Resources.Strings.RemoteOptimizationRFXInstallationLabelFailedToReconnect);
        }

        //HI boot happen: lets touch connected instruments programname to trigger the hearing instruments onboardupdate.
        foreach (var hi in hm.CurrentHearingSystem.GetConnectedHearingInstruments()) {
            var program = hi.GetProgramForIndex(ProgramIndex.HomeScreen);
            var name = program.Name;
            program.Name = name; // Just touch the name to make the hi onboard update
        }


        status.Progress = 100;
        RosStylingHelper.UpdateStatusText(status);
        status.EnableCheckMark = true;

        logger.Trace("Reboot completed");
    }

    /// <summary>
    /// Disposes any earlier reboot instance, then starts a new state machine whose instance reruns
    /// InstallRft when the reboot succeeds.
    /// </summary>
    private async Task RebootAndContinueAsync(RftInstallationData data, string rftId, HearingInstrumentInfo hiLeft, HearingInstrumentInfo hiRight) {
        this.rebootNeededInstance?.Dispose();
        rebootStateMachine = new RebootNeededStateMachine();
        rebootNeededInstance = new RftRebootNeededInstance(rebootStateMachine, rftId, hiLeft, hiRight) { 
            Page = this,
            InstallVM = this,
            InstallData = data
        };
        rebootStateMachine.Initialise(rebootNeededInstance, true);
    }

    /// <summary>
    /// Polls every 100 ms until no connected instrument reports IsBatchUpdating; there is no
    /// timeout.
    /// </summary>
    private async Task WaitWhileBatchUpdating() {
        logger.Trace("WaitWhileBatchUpdating: waiting");
        var hm = Mvx.GetSingleton<IHearingModel>();

        while(hm.CurrentHearingSystem.GetConnectedHearingInstruments().Where(hi => hi.IsBatchUpdating).Any()) {
            await Task.Delay(100);
        }
        logger.Trace("WaitWhileBatchUpdating: done");
    }

    /// <summary>
    /// Demo run: moves the bar forward 2 to 6 points every 500 ms, capped so it lands exactly on
    /// 100. From 97, for example, the step is Min(2 + r, 3).
    /// </summary>
    private async void RunSimulation() {
        await this.ResetElements();

        this.Footer.ButtonList.Clear();
        this.AddElements(this.rfxConnectionProgressViewModel);


        var status = this.rfxConnectionProgressViewModel.ConnectionStatus;
        status.Progress = 0;
        RosStylingHelper.UpdateStatusText(status);
        status.DisplayProgress = true;

        var rand = new Random();
        while (status.Progress < 100) {
            status.Progress = status.Progress + Math.Min(2 + rand.Next(5), 100 - status.Progress);
            DisplayProgress(status);
            await Task.Delay(500);
        }

        AddCloseButton();
        ShowSuccess();
    }

    /// <summary>
    /// Maps the flow action to a status and a home notification type. Both rollback actions give
    /// RolledBack with a Rollback notification; any other action gives Applied with an Update
    /// notification. Cloud and cache errors are only logged, so the page still ends in success.
    /// </summary>
    private async Task UpdateRftStatus(RftInstallationData data, HearingInstrumentInfo leftHi, HearingInstrumentInfo rightHi) {
        var status = RFTStatus.Applied;
        var homeNotificationData = Mvx.GetSingleton<HomeNotificationData>();

         switch(this.StateData.Action)
        {
            case PageViewModelAction.RollBack:
            case PageViewModelAction.RollBackDispenser:
                homeNotificationData.NotificationType = HomeNotificationType.Rollback;
                status = RFTStatus.RolledBack;
            break;
            default:
                homeNotificationData.NotificationType = HomeNotificationType.Update;
                status = RFTStatus.Applied;
            break;
        }

        if (!IsInDemoMode) {
            try {
                await CloudManager.RFT.SetRFTStatusAsync(data.RFXInfo.RFTID, status);
            } catch (Exception ex) {
                logger.Error(ex, "Updating cloud status failed");
            }
        }

        try {
            // The local cache is looked up by the flow's RfxId, while the cloud call uses the
            // install data's RFTID.
            var rftInfo = RftCache.GetByRftId(this.StateData.RfxId);
            rftInfo.RFTStatus = status;
            RftCache.Save();
        } catch (Exception ex) {
            logger.Trace(ex, "Failed to update the local RFT cache with new status {0}", status);
        }

        //Show idle update notification on home view
        homeNotificationData.ShowNotification = true;

        //Update jsondb with LastFittedId
        foreach (var hiInfo in new[] {leftHi, rightHi }.Where(x=>x!=null)) {
            // Stores each ear's current LastFittedId on its cached rollback info; CreatePackage
            // discards rollback data whose LastFittedId no longer matches the instrument.
            var rrbi = this.RftCache[hiInfo.HIIDAsString];
            if (rrbi != null) {
                rrbi.LastFittedId = this.GetLastFittedId(hiInfo);
                RftCache.Save();
            }
        }
    }

    /// <summary>
    /// Adds the given elements in order, as the base does for a list.
    /// </summary>
    private void AddElements(params PageElementViewModel[] elements) => base.AddElements(elements);

    /// <summary>
    /// Restores the default items, disposes the current ready check through the property setter,
    /// and disposes any reboot instance.
    /// </summary>
    private async Task ResetElements() {
        var items = await this.CreateItems();
        this.RemoveElements(this.Elements.ToArray());
        this.AddElements(items);

        this.ReadyCheck = null;
        this.rebootNeededInstance?.Dispose();
    }

    /// <summary>
    /// Compare number of paired hearing instruments with expected hi's.
    /// </summary>
    /// <returns>Returns an apropriate response if number of paired hi's is not as expected.</returns>
    private VerifyConnectedHIsResult? VerifyConnectedHIs(IHearingModel hm, HearingInstrumentInfo[] hiArray) {
        var connectedHis = hm.CurrentHearingSystem.GetPairedHearingInstruments().Count;
        var hisExpected = hiArray.Where(x => x != null).Count();

        if (connectedHis != hisExpected) {
            return new VerifyConnectedHIsResult {
                    Header = new StringsIds(StringsIds.RemoteOptimizationRFXInstallationLabelTitleInstallUpdateWentWrong),
                    Message = conDisplayHelper.InstallationFailedPleaseRestart,
                    FinalErrorHeader = new StringsIds(StringsIds.ROSRftInstallationFailedTitleLabel),
                    FinalErrorMessage = conDisplayHelper.InstallationFailedPleaseRestartHiAndTryLaterMessage
                };
        }

        return null;
    }
    private void DisplayProgress(Gandalf.ViewModels.EntryFlow.Elements.ConnectionProgressViewModel status) {
        RosStylingHelper.UpdateStatusText(status);
    }

    /// <summary>
    /// Texts for the error page: the first pair is used while a retry is offered, and the Final
    /// pair once ShowException takes its final-error branch.
    /// </summary>
    private struct VerifyConnectedHIsResult {
        public StringsIds Header;
        public StringsIds Message;
        public StringsIds FinalErrorHeader;
        public StringsIds FinalErrorMessage;
    }

    #endregion

    /// <summary>
    /// On disposing, also disposes the reboot instance and clears the field.
    /// </summary>
    protected override void Dispose(bool disposing) {
        base.Dispose(disposing);

        if (disposing) {
            this.rebootNeededInstance?.Dispose();
            this.rebootNeededInstance = null;
        }
    }

    /// <summary>
    /// The sender must be the CompositeProgressReporter. Its MinValue is halved and scaled to 0–50,
    /// so 0.6 gives 30. Progress never drops below its current value and is capped at 100.
    /// </summary>
    private void ProgressReporter_ProgressChanged(object sender, EventArgs e) {
        var progress = (sender as CompositeProgressReporter<double>).MinValue();

        var status = rfxConnectionProgressViewModel.ConnectionStatus;

        progress *= BootProgressFactor;

        var newProgress = Math.Max(status.Progress, Convert.ToInt32(progress * 100));
        if (newProgress != status.Progress) {
            status.Progress = Math.Min(newProgress,100);
            DisplayProgress(status);
        }
    }
}
}
