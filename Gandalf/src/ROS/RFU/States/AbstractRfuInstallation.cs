namespace Gandalf.ROS.RFU.States
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Classes;
    using Gandalf.ConnectionProgress;
    using Common;
    using global::Common;
    using global::Common.Logging;
    using global::Common.Statemachine.Model;
    using global::Common.Statemachine.Runtime;
    using Model;
    using MvvmCross.Core.ViewModels;
    using ViewModels;
    using ViewModels.Common;
    using ViewModels.Common.Pages;
    using ViewModels.EntryFlow.Elements;
    using Cloud = global::Cloud;
    using ConnectionProgressViewModel = Gandalf.ViewModels.Common.Pages.ConnectionProgressViewModel;

    /// <summary>
    /// Models the state machine for the RFU installation process.
    /// </summary>
    public abstract class AbstractRfuInstallation : StateMachineInstance<AbstractRfuInstallation>
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<AbstractRfuInstallation>();
        private readonly global::Common.Statemachine.Model.StateMachine<AbstractRfuInstallation> model;
        private readonly AbstractRfuPageViewModel viewModel;
        private ConnectionProgressViewModel connectionProgressElement;
        private MessagePageElementViewModel headerTitleElement;
        private MessagePageElementViewModel headerMessageElement;
        private MessagePageElementViewModel statusMessageElement;
        private MessagePageElementViewModel estimatedRemainingMessageElement;
        private Cloud.RemoteFirmwareUpdateInfo[] packages;
        private ReadyCheckListViewModel readyCheck;
        private RfuInstallationStatus cloudStatus;
        private Exception error;
        private int retryCount;
        private int restoreCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractRfuInstallation"/> class.
        /// </summary>
        /// <param name="model">The state machine model.</param>
        /// <param name="viewModel">The view model.</param>
        /// <param name="stateData">The state data object.</param>
        protected AbstractRfuInstallation(
            global::Common.Statemachine.Model.StateMachine<AbstractRfuInstallation> model, 
            AbstractRfuPageViewModel viewModel, 
            [NotNull] RfuFlow stateData)
        {
            // A null stateData is replaced with an empty RfuFlow, which leaves the package list
            // empty. CurrentPackage and NextPackage then return null, and CurrentSideLabel returns
            // null, so any call that formats CurrentSideLabel.Text fails.
            if (stateData == null)
            {
                this.StateData = new RfuFlow();
            }
            else
            {
                this.StateData = stateData;
            }

            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            this.viewModel = viewModel;

            this.model = model;
            this.DataDictionary = this.StateData.DataDictionary;
            // This copies the ordered packages once, here in the constructor. Later changes to
            // StateData.OrderedValues are not seen. The array's order is what CurrentPackageIndex
            // indexes into.
            this.packages = this.StateData.OrderedValues.ToArray();

            this.connectionProgressElement = new ConnectionProgressViewModel(true, false)
            {
                HideErrors = false
            };

            // Remove left icon if we are only fitting for one side
            if (!this.packages.Any(x => x.HearingInstrument.EarSide == Cloud.Earside.Left))
            {
                this.connectionProgressElement.ConnectionStatus.LeftDeviceProgressViewModel.Status =
                    ConnectionStatus.NotAvailable;
            }

            // Remove right icon if we are only fitting for one side
            if (!this.packages.Any(x => x.HearingInstrument.EarSide == Cloud.Earside.Right))
            {
                this.connectionProgressElement.ConnectionStatus.RightDeviceProgressViewModel.Status =
                    ConnectionStatus.NotAvailable;
            }
        }

        /// <summary>
        /// Gets the current firmware update info object.
        /// </summary>
        /// <value>The current <see cref="Cloud.RemoteFirmwareUpdateInfo"/> object.</value>
        /// <remarks>Returns null if the <see cref="CurrentPackageIndex"/> is out of range.</remarks>
        public Cloud.RemoteFirmwareUpdateInfo CurrentPackage
        {
            get
            {
                if (this.CurrentPackageIndex < 0 || this.CurrentPackageIndex >= this.packages.Length)
                {
                    return null;
                }

                return this.packages[this.CurrentPackageIndex];
            }
        }

        public Cloud.RemoteFirmwareUpdateInfo NextPackage
        {
            get
            {
                // The "+ 1 < 0" test is true only for an index of -2 or below.
                if (this.CurrentPackageIndex + 1 < 0 ||
                    this.CurrentPackageIndex + 1 >= this.packages.Length)
                {
                    return null;
                }

                return this.packages[this.CurrentPackageIndex + 1];
            }
        }

        /// <summary>
        /// Gets the number of hearing devices successfully updated so far.
        /// </summary>
        public int CompletedPackageCount
        {
            get
            {
                // The index doubles as the count of completed packages. This works because
                // GoToNextPackage only moves it forward after a package finishes.
                return this.CurrentPackageIndex;
            }
        }

        /// <summary>
        /// Returns a <see cref="StringsIds"/> object with the string identifiers in the app to use when referring to
        /// the current side.
        /// </summary>
        /// <value>The <see cref="CurrentPackage"/> earside converted to a <see cref="StringsIds"/> object.</value>
        public StringsIds CurrentSideLabel
        {
            get
            {
                if (this.CurrentPackage == null)
                {
                    return null;
                }

                // Any side that is not Left, including unexpected values, is labeled as right.
                return (this.CurrentPackage.HearingInstrument.EarSide == Cloud.Earside.Left
                           ? new StringsIds("ROSNewRSRDefineEarsideLabelLeft")
                           : new StringsIds("ROSNewRSRDefineEarsideLabelRight")).ToLower();
            }
        }

        /// <summary>
        /// Gets a reference to the data dictionary stored in flow state data object. This holds the firmware update
        /// info keyed based on "mac:&lt;MAC&gt;" string.
        /// </summary>
        protected Dictionary<string, Cloud.RemoteFirmwareUpdateInfo> DataDictionary { get; private set; }

        /// <summary>
        /// Gets or sets the current package index to use.
        /// </summary>
        /// <value>The current package index.</value>
        /// <remarks>This value is a reference to <see cref="StateData"/>.<see cref="RfuFlow.CurrentPackageIndex">
        /// CurrentPackageIndex</see> and will be written to the ROS cache file when set.</remarks>
        protected int CurrentPackageIndex
        {
            get
            {
                return this.StateData.CurrentPackageIndex;
            }

            set
            {
                // Every assignment is saved to the cache right away, so the position survives an
                // app restart. Each increment costs one save.
                this.StateData.CurrentPackageIndex = value;
                ROSCacheHelper.RfuCache.Save();
            }
        }

        /// <summary>
        /// Gets or sets the current installation status.
        /// </summary>
        /// <value>The current installation status.</value>
        protected RfuInstallationStatus CloudStatus
        {
            get
            {
                return this.cloudStatus;
            }

            set
            {
                logger.Trace("Setting cloud status to {0}", value);
                this.cloudStatus = value;
            }
        }

        /// <summary>
        /// Gets the view model this state machine controls.
        /// </summary>
        protected AbstractRfuPageViewModel ViewModel
        {
            get
            {
                return this.viewModel;
            }
        }

        protected Exception Error
        {
            get
            {
                return this.error;
            }

            set
            {
                this.error = value;
                // Once a rollback-requiring firmware error has been seen, the critical flag stays
                // true. Later errors that are non-critical, or null, do not clear it. That keeps
                // PerformRetry on the restore path.
                if (this.FirmwareUpdateError?.RollbackRequired ?? false)
                {
                    this.CriticalErrorHasOccurred = true;
                }
            }
        }

        protected bool CriticalErrorHasOccurred { get; set; }

        protected ConnectionProgressViewModel ConnectionProgressElement
        {
            get
            {
                return this.connectionProgressElement;
            }
        }

        /// <summary>
        /// Gets or sets the header title element.
        /// </summary>
        protected MessagePageElementViewModel HeaderTitleElement
        {
            get
            {
                return this.headerTitleElement;
            }

            set
            {
                this.headerTitleElement = value;
            }
        }

        protected MessagePageElementViewModel HeaderMessageElement
        {
            get
            {
                return this.headerMessageElement;
            }

            set
            {
                this.headerMessageElement = value;
            }
        }

        protected global::Common.Statemachine.Model.StateMachine<AbstractRfuInstallation> Model
        {
            get
            {
                return this.model;
            }
        }

        /// <summary>
        /// Gets or sets the status text element.
        /// </summary>
        public MessagePageElementViewModel StatusMessageElement
        {
            get
            {
                return this.statusMessageElement;
            }

            set
            {
                this.statusMessageElement = value;
            }
        }

        /// <summary>
        /// Gets or sets the estimated remaining text element.
        /// </summary>
        public MessagePageElementViewModel EstimatedRemainingMessageElement
        {
            get
            {
                return this.estimatedRemainingMessageElement;
            }

            set
            {
                this.estimatedRemainingMessageElement = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of tries.
        /// </summary>
        public int RetryCount
        {
            get
            {
                return this.retryCount;
            }

            set
            {
                this.retryCount = value;
                logger.Trace("RetryCount set to new value: {0}", value);
            }
        }

        /// <summary>
        /// Gets a <see cref="bool"/> indicating if we can retry or not.
        /// </summary>
        /// <value><c>true</c> if <see cref="RetryCount"/> is less than <see cref="MaxRetryCount"/>; <c>false</c>
        /// otherwise.</value>
        /// <remarks>Two "failure" counters are maintained for the retry mechanism:
        /// <list type="table">
        /// <listheader>
        /// <term>Name</term>
        /// <description>Description</description>
        /// </listheader>
        /// <item>
        /// <term>RetryCount</term>
        /// <description>This is a general retry counter for attempts done during restore. This is counting
        /// "progress"-type errors (actual error messages received during the update attempt)</description>
        /// </item>
        /// <item>
        /// <term>UserErrorRetryCount</term>
        /// <description>This is a counter for the number of times the user fails to free up Bluetooth resources or
        /// otherwise remove conditions that prevent the update from running. This is basically a count for "pre-update"
        /// conditions that are counted depending on user interaction.
        /// </description>
        /// </item>
        /// </list>
        /// </remarks>
        protected bool CanRetry
        {
            get
            {
                // Retrying is allowed only before any restore has begun. User-caused errors are
                // subtracted from RetryCount, so failures the user caused do not use up the
                // automatic retry budget. Example: RetryCount 4, UserErrorRetryCount 2,
                // MaxRetryCount 3 gives 4 - 2 = 2 < 3, so a retry is still allowed.
                var canRetry = !this.IsRestoreStarted
                               && this.RetryCount - this.UserErrorRetryCount < this.MaxRetryCount;
                logger.Trace(
                    "Query for CanRetry returns: {0}. IsRestoreStarted = {1}, RetryCount = {2}, UserErrorRetryCount = {3}, MaxRetryCount = {4}",
                    canRetry,
                    this.IsRestoreStarted,
                    this.RetryCount,
                    this.UserErrorRetryCount,
                    this.MaxRetryCount);
                return canRetry;
            }
        }

        /// <summary>
        /// Gets a <see cref="bool"/> indicating if we can retry or not.
        /// </summary>
        /// <value><c>true</c> if <see cref="RestoreCount"/> is less than <see cref="MaxRestoreCount"/>;
        /// <c>false</c> otherwise.</value>
        /// <remarks>Two "failure" counters are maintained for the retry mechanism:
        /// <list type="table">
        /// <listheader>
        /// <term>Name</term>
        /// <description>Description</description>
        /// </listheader>
        /// <item>
        /// <term>RestoreCount</term>
        /// <description>This is a general retry counter for attempts done after an initial failed attempt to send data.
        /// This is counting "progress"-type errors (actual error messages received during the update)</description>
        /// </item>
        /// <item>
        /// <term>UserErrorRetryCount</term>
        /// <description>This is a counter for the number of times the user fails to free up Bluetooth resources or
        /// otherwise remove conditions that prevent the update from running. This is basically a count for "pre-update"
        /// conditions that are counted depending on user interaction.
        /// </description>
        /// </item>
        /// </list>
        /// </remarks>
        protected bool CanRestore
        {
            get
            {
                // User-caused errors are subtracted here as well. UserErrorRetryCount is reset to
                // zero when a restore starts, so from then on the subtraction only counts user
                // errors made during the restore.
                var canRestore = this.RestoreCount - this.UserErrorRetryCount
                                <
                                this.MaxRestoreCount;
                logger.Trace(
                    "Query for CanRestore returns: {0}. RestoreCount = {1}, UserErrorRetryCount = {2}, MaxRestoreCount = {3}",
                    canRestore,
                    this.RestoreCount,
                    this.UserErrorRetryCount,
                    this.MaxRestoreCount);
                return canRestore;
            }
        }

        /// <summary>
        /// Gets the maximum number of tries defined.
        /// </summary>
        /// <value>The maximum number of tries.</value>
        protected virtual int MaxRetryCount
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// Gets or sets the count of how many times "Restore" has been entered.
        /// </summary>
        public int RestoreCount
        {
            get
            {
                return this.restoreCount;
            }

            set
            {
                this.restoreCount = value;
                logger.Trace("RestoreCount set to new value: {0}", value);
            }
        }

        /// <summary>
        /// Gets the maximum number of restore tries defined. If this value is reached, "Fail" will be entered.
        /// </summary>
        /// <value>The maximum number of restore count.</value>
        protected virtual int MaxRestoreCount
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the restore failed and "devices to service" is shown.
        /// </summary>
        /// <value><c>true</c> if [restore failed]; otherwise, <c>false</c>.</value>
        public bool RestoreFailed { get; set; }

        /// <summary>
        /// Gets a value indicating interval between tries.
        /// </summary>
        /// <value>The retry wait interval in seconds.</value>
        public virtual int RetryWaitIntervalInSeconds
        {
            get
            {
                return 15;
            }
        }

        /// <summary>
        /// Gets the maximum number of user-caused errors. If reaching this value, the UI will show a "Cancel
        /// installation" button.
        /// </summary>
        /// <value>The maximum user error retry count.</value>
        protected virtual int MaxUserErrorRetryCount
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// Gets or sets the number of tries for user caused errors.
        /// </summary>
        public int UserErrorRetryCount { get; set; }

        public bool ShowProgress
        {
            get
            {
                return this.ConnectionProgressElement.ConnectionStatus.DisplayProgress;
            }

            set
            {
                this.ConnectionProgressElement.ConnectionStatus.DisplayProgress = value;
            }
        }

        public FirmwareUpdateException FirmwareUpdateError
        {
            get
            {
                return this.Error as FirmwareUpdateException;
            }
        }

        protected RfuFlow StateData { get; set; }

        /// <summary>
        /// Gets a value indicating whether the RFU is a binaural RFU.
        /// </summary>
        protected bool IsBinaural
        {
            get
            {
                return this.packages.Length > 1;
            }
        }

        protected bool IsRestoreStarted { get; set; }

        /// <summary>
        /// Gets or sets the Ready Check.
        /// </summary>
        protected ReadyCheckListViewModel ReadyCheck
        {
            get
            {
                return this.readyCheck;
            }

            set
            {
                // The old ready check is disposed before it is replaced. Assigning the same
                // instance again is skipped so the live instance is not disposed. The new instance
                // gets the OkStateChanged handler; this setter never unsubscribes it from the old
                // one.
                if (this.readyCheck == value)
                {
                    // Do nothing
                    return;
                }
                
                if (this.readyCheck != null)
                {
                    this.readyCheck.Dispose();
                }

                this.readyCheck = value;
                if (value != null)
                {
                    value.OkStateChanged += this.ReadyCheck_OkStateChanged;
                }
            }
        }

        /// <summary>
        /// Writes the current cloud status to the cloud.
        /// </summary>
        /// <returns>Awaitable task.</returns>
        public abstract Task WriteCloudStatusToCloudAsync();

        /// <summary>
        /// Creates the UI elements to use during the installation tips showing.
        /// </summary>
        public virtual void CreateInstallTipsUIElements()
        {
            logger.Trace("CreateInstallTipsUIElements entered");

            this.ViewModel.Footer.ButtonList.Reload(this.CreateInstallTipsButtons());
            PageElementViewModel[] elements = this.CreateInstallTipsElements();
            this.ViewModel.PageElements.Reload(elements);
        }

        /// <summary>
        /// Creates the UI elements to use during the installation phase.
        /// </summary>
        public virtual void CreateInstallUIElements()
        {
            logger.Trace("CreateInstallUIElements entered");

            this.SetConnectionStatus(HearingInstrumentState.In, HearingInstrumentState.Standby);
            this.ShowProgress = true;

            this.ViewModel.Footer.ButtonList.Clear();

            var elements = this.CreateInstallationElements();

            this.ViewModel.PageElements.Reload(elements);
        }

        /// <summary>
        /// Creates the UI elements to use during the failing phase.
        /// </summary>
        public virtual void CreateFailingUIElements()
        {
            logger.Trace("CreateFailingUIElements entered");

            this.SetConnectionStatus(HearingInstrumentState.Out, HearingInstrumentState.Standby);
            this.ShowProgress = false;

            PageElementViewModel[] elements = new PageElementViewModel[]
                                        {
                                            CreateHeaderTopSpace(),
                                            this.headerTitleElement =
                                            MessagePageElementViewModel.CreateCaptionHeaderWithText(
                                                new StringsIds("RemoteOptimizationRFXInstallationLabelInstallUpdatePleaseWait")),
                                            this.headerMessageElement =
                                            MessagePageElementViewModel.CreateHeaderMessageWithText(
                                                new StringsIds("RemoteOptimizationRFXInstallationLabelInstallUpdateNextStep")),
                                            this.ConnectionProgressElement,
                                            new DividerPageElementViewModel
                                            {
                                                Height = 90,
                                                BackgroundColor =
                                                                        SharedThemeManager.LightTheme.Background
                                            },
                                            this.statusMessageElement =
                                            MessagePageElementViewModel.CreateDefaultCenteredWithText(
                                                new StringsIds()),
                                            new DividerPageElementViewModel
                                            {
                                                Height = 8,
                                                BackgroundColor =
                                                                        SharedThemeManager.LightTheme.Background
                                            },
                                            this.estimatedRemainingMessageElement =
                                            MessagePageElementViewModel.CreateDefaultCenteredWithText(
                                                new StringsIds())
                                        };

            this.ViewModel.PageElements.Reload(elements);
        }

        /// <summary>
        /// Shows the close button for the firmware update screen.
        /// </summary>
        public void ShowCloseButton()
        {
            logger.Trace("ShowCloseButton entered");

            this.ViewModel.Footer.ButtonList.Reload(new ToolbarButtonViewModel[] { this.CreateCloseButton("Close") });
        }

        /// <summary>
        /// Sets the state to not started.
        /// </summary>
        public void SetNotStartedState()
        {
            logger.Trace("SetNotStartedState entered");
            this.CloudStatus = RfuInstallationStatus.NotStarted;
        }

        /// <summary>
        /// Sets the status to In Progress.
        /// </summary>
        public void SetInProgressStatus()
        {
            logger.Trace("SetInProgressStatus entered");
            this.CloudStatus = RfuInstallationStatus.InProgress;
        }

        /// <summary>
        /// Sets the status to failing.
        /// </summary>
        public void SetFailingStatus()
        {
            logger.Trace("SetFailingStatus entered");
            this.CloudStatus = RfuInstallationStatus.Failing;
            logger.Warn("RFU installation failed with error: {0}", this.Error);
        }

        /// <summary>
        /// Sets the status to succeeded.
        /// </summary>
        public void SetSucceededStatus()
        {
            logger.Trace("SetSucceededStatus entered");
            this.CloudStatus = RfuInstallationStatus.Succeeded;
        }

        /// <summary>
        /// Sets the status to failed.
        /// </summary>
        public void SetFailedStatus()
        {
            logger.Trace("SetFailedStatus entered");
            // If the restore failed or the user cancelled, the cloud status is reported as
            // escalated.
            this.CloudStatus = this.RestoreFailed ? RfuInstallationStatus.FailedWithEscalation : RfuInstallationStatus.Failed;
        }

        /// <summary>
        /// Increases the value of the <see cref="CurrentPackageIndex"/> counter.
        /// </summary>
        public void GoToNextPackage()
        {
            logger.Trace("GoToNextPackage entered");
            // The index never moves past the last package. On the last package this call does
            // nothing, so CompletedPackageCount stays one below the total.
            if (this.NextPackage != null)
            {
                this.CurrentPackageIndex += 1;
            }
        }

        public void ClearInstallationStatus()
        {
            logger.Trace("ClearInstallationStatus entered");
            this.SetStatusText(new StringsIds());
            this.SetEstimatedTimeRemainingText(new StringsIds());
        }

        /// <summary>
        /// Shows the success screen. This can be either the final one or an in-between screen.
        /// </summary>
        /// <returns>Awaitable task.</returns>
        public virtual async Task ShowSuccessAsync()
        {
            logger.Trace("ShowSuccessAsync entered");
            NavigationHelper.ShowViewModel<RfuSuccessViewModel>(new PageViewModelInitArguments { FlowId = this.StateData.Id });
        }

        /// <summary>
        /// Shows the failure screen.
        /// </summary>
        /// <returns>Awaitable task.</returns>
        public virtual async Task ShowFailureAsync()
        {
            logger.Trace("ShowFailureAsync entered");

            this.SetConnectionStatus(HearingInstrumentState.Out, HearingInstrumentState.Standby);
            this.ShowProgress = false;
            this.ShowCloseButton();
            this.ViewModel.PageElements.Reload(this.CreateErrorElements());
        }

        protected void UpdateCenterIcon(IconViewModel icon)
        {
            this.connectionProgressElement.ConnectionStatus.EnableCheckMark = true;
            this.connectionProgressElement.ConnectionStatus.Success = true;
            this.connectionProgressElement.ConnectionStatus.CheckMark = icon;
        }

        /// <summary>
        /// Shows the install tips for current package.
        /// </summary>
        /// <returns>Awaitable task.</returns>
        public virtual async Task ShowInstallTipsForCurrentPackage()
        {
            logger.Trace("ShowInstallTipsForCurrentPackage entered");
        }

        /// <summary>
        /// Prepares the remote firmware update object for sending data to the device.
        /// </summary>
        /// <returns>Awaitable task.</returns>
        public virtual async Task PrepareAsync()
        {
            logger.Trace("PrepareAsync entered");
            this.SetStatusText(new StringsIds("RFUInstallationStatusTitle1")
                .Format(this.CurrentSideLabel.Text));
        }

        /// <summary>
        /// Sends the data to the device.
        /// </summary>
        /// <returns>Awaitable task.</returns>
        public virtual async Task WriteAsync()
        {
            logger.Trace("WriteAsync entered");
            this.SetStatusText(new StringsIds("RFUInstallationStatusTitle2").Format(this.CurrentSideLabel.Text));
        }

        /// <summary>
        /// Finishes the installation.
        /// </summary>
        /// <returns>Awaitable task.</returns>
        public virtual async Task FinishInstallationAsync()
        {
            logger.Trace("FinishInstallationAsync entered");
            this.SetStatusText(new StringsIds("RFUInstallationStatusTitle3").Format(this.CurrentSideLabel.Text));
        }

        public virtual async Task PrepareRollbackAsync()
        {
            logger.Trace("PrepareRollbackAsync entered");
            this.SetHeaderText(new StringsIds("RFUInstallationFailedTitle"));
            this.SetHeaderMessage(new StringsIds("RFUInstallationFailedWithAttemptToRestoreBody"));
        }

        /// <summary>
        /// Performs initial transition upon exception.
        /// </summary>
        /// <param name="increaseCount">If this call is in response to an <see cref="CanRestore"/> true case, set this
        /// parameter to true in order to track the error.</param>
        public virtual void PerformRetry(bool increaseCount)
        {
            logger.Trace("PerformRetry entered");
            this.ViewModel.Buttons.Clear();
            // The order of checks matters. Retry is tried first, then restore, and "Fail" is
            // reached when restore is allowed but no critical error has occurred, or when neither
            // retry nor restore is allowed.
            if (!this.CanRetry)
            {
                if (this.CanRestore)
                {
                    if (this.CriticalErrorHasOccurred)
                    {
                        // The first time a restore is entered, it does not add to RestoreCount. It
                        // marks the restore as started, which disables CanRetry from then on, and
                        // clears the user error count so that earlier pre-update failures do not
                        // change the restore budget.
                        if (!this.IsRestoreStarted)
                        {
                            this.IsRestoreStarted = true;
                            this.UserErrorRetryCount = 0;
                        }
                        else if (increaseCount)
                        {
                            this.RestoreCount += 1;
                        }

                        this.Model.Evaluate(this, "Restore");
                    }
                    else
                    {
                        this.Model.Evaluate(this, "Fail");
                    }
                }
                else
                {
                    this.Model.Evaluate(this, "Fail");
                }
            }
            else
            {
                // When called from the ready check with false, nothing is added to the count. A
                // retry the user triggers after fixing Bluetooth therefore does not use up the
                // retry budget.
                if (increaseCount)
                {
                    this.RetryCount += 1;
                }

                this.Model.Evaluate(this, "Retry");
            }
        }

        /// <summary>
        /// Shows the failing message.
        /// </summary>
        public virtual void ShowFailing()
        {
            logger.Trace("ShowFailing entered");
            this.SetHeaderText(new StringsIds("RFUInstallationFailedTitle"));
            this.SetHeaderMessage(new StringsIds("RFUInstallationFailedFallback"));
        }

        /// <summary>
        /// Cleans up the Bluetooth failing view.
        /// </summary>
        public void CleanupBluetoothFailing()
        {
            this.ReadyCheck = null;
        }

        /// <summary>
        /// Shows the special UI for Bluetooth failings.
        /// </summary>
        public virtual void BluetoothFailingAsync()
        {
            logger.Trace("BluetoothFailingAsync entered");
            // The retry callback passes false, so a user-driven retry does not increase
            // RetryCount.
            this.ReadyCheck = new ReadyCheckListViewModel(
                this.ViewModel.Footer,
                () => this.PerformRetry(false),
                this.ViewModel.PageElements)
                                  {
                                      AllowDisconnected = true
                                  };
            this.ReadyCheck.Refresh();
        }

        /// <summary>
        /// Every time the ready check reports a not-OK state, that counts as a user error. Once
        /// MaxUserErrorRetryCount is reached, a cancel option is offered.
        /// </summary>
        private void ReadyCheck_OkStateChanged(object sender, EventArgs e)
        {
            var chk = sender as ReadyCheckListViewModel;

            if (chk == null)
            {
                return;
            }

            if (!chk.IsAllOk)
            {
                this.UserErrorRetryCount += 1;
            }

            this.AddCancelToCheckIfAllowed(chk);
        }

        private void AddCancelToCheckIfAllowed(ReadyCheckListViewModel chk)
        {
            // The cancel command is set only once. The null check stops later state changes from
            // replacing it.
            if (this.UserErrorRetryCount >= this.MaxUserErrorRetryCount && chk.CancelButtonCommand == null)
            {
                chk.CancelButtonCommand = new MvxCommand(this.ShowCancelDialog);
            }
        }

        /// <summary>
        /// Shows the cancel dialog.
        /// </summary>
        private void ShowCancelDialog()
        {
            // The flag is captured by both button commands and by the close callback. Cancellation
            // happens only when "yes" set the flag before the dialog closed.
            bool cancel = false;
            Action<DialogViewModel> callback = (dlg) =>
            {
                if (cancel)
                {
                    this.PerformUserCancellation();
                }
            };

            var yesCommand = new MvxCommand(() => { cancel = true; });
            var noCommand = new MvxCommand(() => { cancel = false; });
            var buttons = new List<DialogButtonViewModel>
                              {
                                  DialogViewModelInitArguments.CreateDefaultButton(
                                      new StringsIds("RFXInstallationErrorAbortNotificationConfirmButtonText"),
                                      yesCommand, true),
                                  DialogViewModelInitArguments.CreateBoldButton(
                                      new StringsIds("RFXInstallationErrorAbortNotificationDeclineButtonText"),
                                      noCommand, true)
                              };
            var helper = new ErrorDisplayHelper();
            DialogViewModel.ShowDialog(
                new StringsIds("RFXInstallationErrorAbortNotificationTitle"),
                helper.CancelRfuInstallationMessage,
                buttons,
                completionHandler: callback,
                uitestid: UITestIDs.DialogBoxHiInstallationAbort);
        }

        /// <summary>
        /// Performs the user cancellation actions.
        /// </summary>
        protected void PerformUserCancellation()
        {
            this.ViewModel.Buttons.Clear();
            // A user cancellation is treated as a failed restore. SetFailedStatus then reports
            // FailedWithEscalation, and the error screen shows the contact-professional text.
            this.RestoreFailed = true;
            this.Model.Evaluate(this, "UserCancelled");
        }

        protected ToolbarButtonViewModel CreateStandardButton(PageButtonCommand cmd, StringsIds text, Alignment alignment)
        {
            FontStyle fontStyle;
            switch (alignment)
            {
                case Alignment.Left:
                    fontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActiveLeft;
                    break;
                case Alignment.Right:
                    fontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActiveRight;
                    break;
                case Alignment.Center:
                default:
                    fontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActiveCenter;
                    break;
            }

            LabelViewModel label = new LabelViewModel
            {
                FontStyle = fontStyle,
                Text = text
            };

            var button = new ToolbarButtonViewModel
            {
                ButtonType = ToolbarButtonType.Standard,
                Click = cmd,
                HorizontalAlignment = alignment,
                Label = label
            };

            return button;
        }

        protected ToolbarButtonViewModel CreateCancelButton(PageButtonCommand cmd)
        {
            var icon = new IconViewModel
            {
                IconName = "icon_close_m",
                NormalColor = SharedThemeManager.LightTheme.Element
            };
            var button = new ToolbarButtonViewModel
            {
                ButtonType = ToolbarButtonType.Cancel,
                Click = cmd,
                HorizontalAlignment = Alignment.Right,
                Icon = icon
            };

            return button;
        }

        /// <summary>
        /// Logs a "certificate failing" event.
        /// </summary>
        public virtual async Task CertificateFailingAsync()
        {
            logger.Trace("CertificateFailingAsync entered");
            await this.GeneralFailingAsync();
        }

        /// <summary>
        /// Handles a generic "fail" event.
        /// </summary>
        public virtual async Task GeneralFailingAsync()
        {
            logger.Trace("GeneralFailingAsync entered");
            // This brief delay runs before any checks or UI changes are made.
            await Task.Delay(200);

            // The same CanRetry/CanRestore check is made again inside PerformRetry after the wait.
            // The counters may change during the wait, so the branch taken there can differ from
            // this one.
            if (this.CanRetry || this.CanRestore)
            {
                this.CreateFailingUIElements();
                this.ShowFailing();
                // With the default of 15 seconds this waits 15000 ms before retrying. Overriding
                // RetryWaitIntervalInSeconds changes the delay, which is given in milliseconds.
                await Task.Delay(this.RetryWaitIntervalInSeconds * 1000);
                this.PerformRetry(true);
            }
            else
            {
                this.Model.Evaluate(this, "Fail");
            }
        }

        /// <summary>
        /// Resets the retry count.
        /// </summary>
        /// <remarks>This method is called when RFU is initiated and also in special cases when initiating a restore.
        /// </remarks>
        public virtual void ResetRetryCount()
        {
            logger.Trace("ResetRetryCount entered");
            this.RetryCount = 0;
            this.UserErrorRetryCount = 0;
            this.RestoreCount = 0;
        }

        /// <summary>
        /// Performs an abortion based on a low battery state and informs the user.
        /// </summary>
        public virtual void HandleBatteryFailure()
        {
            logger.Trace("HandleBatteryFailure entered");
            // When no retry is left, the update is aborted instead of showing the battery dialog.
            // The local async void function evaluates "Abort" after a brief delay and is not
            // awaited, so this method returns first and any exception it throws is not seen by the
            // caller.
            if (!this.CanRetry)
            {
                async void AsyncCallback()
                {
                    await Task.Delay(200);
                    this.Model.Evaluate(this, "Abort");
                }

                AsyncCallback();
                return;
            }

            this.ShowProgress = false;
            // This callback runs when the dialog closes, and it waits 5 seconds before retrying.
            // It calls PerformRetry(true), so each low-battery dialog counts against the retry
            // budget.
            Action<DialogViewModel> callback = async (dlg) =>
            {
                await Task.Delay(5000);
                this.PerformRetry(true);
            };

            // The button command is empty because the retry happens in the dialog's close
            // callback.
            var yesCommand = new MvxCommand(() => { });
            var buttons = new List<DialogButtonViewModel>
                              {
                                  DialogViewModelInitArguments.CreateBoldButton(
                                      new StringsIds("RemoteOptimizationRFXInstallationRetryButtonText"),
                                      yesCommand,
                                      true)
                              };
            DialogViewModel.ShowDialog(
                this.IsBinaural ? new StringsIds("RFUInstallationNotificationReplaceBatteriesTitle") : new StringsIds("RFUInstallationNotificationReplaceBatteriesTitleSingle"),
                this.IsBinaural ? new StringsIds("RFUInstallationNotificationReplaceBatteriesBody") : new StringsIds("RFUInstallationNotificationReplaceBatteriesBodySingle"),
                buttons,
                completionHandler: callback,
                uitestid: UITestIDs.DialogBoxHiBatteriesLow);
        }

        /// <summary>
        /// Sets a flag indicating that the firmware update process was aborted.
        /// </summary>
        public void SetAbortedStatus()
        {
            logger.Trace("SetAbortedStatus entered");
            this.CloudStatus = RfuInstallationStatus.Aborted;
        }

        /// <summary>
        /// Shows the error screen for an aborted update resulting from low battery.
        /// </summary>
        public void ShowAbortedBattery()
        {
            var elements = this.CreateErrorElements(ErrorElementsType.BatteryFailure_6F);

            this.ShowProgress = false;

            this.ViewModel.PageElements.Reload(elements);
        }

        /// <summary>
        /// Sets the text for the header title element.
        /// </summary>
        /// <param name="text">The text to set.</param>
        protected void SetHeaderText(StringsIds text)
        {
            this.UpdateElementText(this.HeaderTitleElement, text);
        }

        /// <summary>
        /// Sets the text for the header message element.
        /// </summary>
        /// <param name="text">The text to set.</param>
        protected void SetHeaderMessage(StringsIds text)
        {
            this.UpdateElementText(this.HeaderMessageElement, text);
        }

        /// <summary>
        /// Sets the text for the status message element.
        /// </summary>
        /// <param name="text">The text to set.</param>
        protected void SetStatusText(StringsIds text)
        {
            this.UpdateElementText(this.StatusMessageElement, text);
        }

        /// <summary>
        /// Sets the text for the estimated remaining time message element.
        /// </summary>
        /// <param name="text">The text to set.</param>
        protected void SetEstimatedTimeRemainingText(StringsIds text)
        {
            this.UpdateElementText(this.EstimatedRemainingMessageElement, text);
        }

        /// <summary>
        /// Updates the connection status and display text with progress information.
        /// </summary>
        /// <param name="progress">The progress, as a percentage value between 0 and 100.</param>
        /// <param name="estimatedRemainingSeconds">The estimated seconds that remains until progress is 100.</param>
        protected void DisplayProgress(int progress, int estimatedRemainingSeconds)
        {
            // While progress is hidden, for example on the failing or failure screens, progress
            // updates are ignored.
            if (!this.ShowProgress)
            {
                return;
            }

            var connectionProgress = this.ConnectionProgressElement.ConnectionStatus;
            connectionProgress.Progress = progress;
            RosStylingHelper.UpdateStatusText(connectionProgress);

            // Calculate full minutes left and update estimated remaining text
            var remainingMinutes = (estimatedRemainingSeconds - (estimatedRemainingSeconds % 60)) / 60;
            // Below 60 seconds the text says "less than" a minute. From 60 to 89 seconds it uses
            // the singular text. From 90 seconds on it uses the plural text with whole minutes
            // rounded down, so 90 to 119 seconds is shown as "1" with the plural text.
            if (estimatedRemainingSeconds < 60)
            {
                this.SetEstimatedTimeRemainingText(
                    new StringsIds("RFUInstallationTimeRemainingSingularLessThan"));
            }
            else if (estimatedRemainingSeconds < 90)
            {
                this.SetEstimatedTimeRemainingText(
                    new StringsIds("RFUInstallationTimeRemainingSingular"));
            }
            else
            {
                this.SetEstimatedTimeRemainingText(
                    new StringsIds("RFUInstallationTimeRemainingPlural")
                        .Format(remainingMinutes));
            }
        }

        /// <summary>
        /// Creates a header space divider.
        /// </summary>
        /// <returns>A new divider.</returns>
        protected static PageElementViewModel CreateHeaderTopSpace()
        {
            return new DividerPageElementViewModel
            {
                BackgroundColor = RosStylingHelper.MessageTitleBackgroundColor,
                Height = 8,
                IndentationLevel = -1
            };
        }

        /// <summary>
        /// Creates a close button that will, upon pressing, generate an event and invoke any default event handler.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <returns>A <see cref="ToolbarButtonViewModel"/> object with configurations.</returns>
        protected ToolbarButtonViewModel CreateCloseButton(string eventName)
        {
            var btn = this.ViewModel.CreateCloseButton();

            var cmd = btn.Click;

            var command = new SimplePageButtonCommand(
                obj =>
                    {
                        // The state machine event is raised before the view model's own close
                        // action runs. The original Click may be null, in which case only the
                        // event fires.
                        this.Model.Evaluate(this, eventName);
                        cmd?.Execute();
                    },
                vm => true);

            btn.Click = command;

            return btn;
        }

        public string GetEventNameFromException(FirmwareUpdateException fwEx)
        {
            // Any idle status not listed here maps to the generic "Fail" event. Callers must pass
            // a non-null exception.
            switch (fwEx.IdleStatus)
            {
                case FirmwareUpdateManagerFirmwareUpdateIdleStatus.BluetoothDisabled:
                case FirmwareUpdateManagerFirmwareUpdateIdleStatus.PairingFailed:
                    return "BluetoothFail";

                case FirmwareUpdateManagerFirmwareUpdateIdleStatus.InvalidCryptographyStatus:
                case FirmwareUpdateManagerFirmwareUpdateIdleStatus.InvalidCertificate:
                    return "CertificateFail";
                
                case FirmwareUpdateManagerFirmwareUpdateIdleStatus.LowBattery:
                    return "BatteryFail";

                default:
                    return "Fail";
            }
        }

        /// <summary>
        /// Updates the text of the supplied message element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="text">The text.</param>
        private void UpdateElementText(MessagePageElementViewModel element, StringsIds text)
        {
            // Elements are null until a page that creates them has been built. Until then, text
            // updates are silently dropped.
            if (element == null)
            {
                return;
            }

            // The message is read, changed and assigned back, presumably so that the setter runs
            // and the view is notified. If Message is a value type, changing only the local copy
            // would not update the element.
            var message = element.Message;
            message.Text = text;
            element.Message = message;
        }

        /// <summary>
        /// Creates the key UI elements shown during the installation that haven't failed yet.
        /// </summary>
        /// <returns>The created list of key UI elements.</returns>
        private PageElementViewModel[] CreateInstallationElements()
        {
            var elements = new PageElementViewModel[]
                             {
                                 CreateHeaderTopSpace(),
                                 this.headerTitleElement =
                                 MessagePageElementViewModel.CreateCaptionHeaderWithText(
                                     new StringsIds("RemoteOptimizationRFXInstallationLabelInstallUpdatePleaseWait")),
                                 this.headerMessageElement =
                                 MessagePageElementViewModel.CreateHeaderMessageWithText(
                                     new StringsIds("RemoteOptimizationRFXInstallationLabelInstallUpdateNextStep")),
                                 this.ConnectionProgressElement,
                                 new DividerPageElementViewModel
                                 {
                                     Height = 90,
                                     BackgroundColor =
                                         SharedThemeManager.LightTheme.Background
                                 },
                                 this.statusMessageElement =
                                     MessagePageElementViewModel.CreateDefaultCenteredWithText(
                                         new StringsIds()),
                                 new DividerPageElementViewModel
                                 {
                                     Height = 8,
                                     BackgroundColor =
                                         SharedThemeManager.LightTheme.Background
                                 },
                                 this.estimatedRemainingMessageElement =
                                     MessagePageElementViewModel.CreateDefaultCenteredWithText(
                                         new StringsIds())
                             };

            return elements;
        }

        /// <summary>
        /// Creates the key UI elements shown during the install tips phase.
        /// </summary>
        /// <returns>The created list of key UI elements.</returns>
        private PageElementViewModel[] CreateInstallTipsElements()
        {
            StringsIds title;

            // "Prepare" is shown for a recovery, for the left side, or when the right side is the
            // first package. The "left succeeded" title is only used for the right side after the
            // left side has finished.
            if (this.StateData.RecoveryStartIndex > 0 || this.CurrentPackage.HearingInstrument.EarSide == Cloud.Earside.Left || (this.CurrentPackageIndex == 0 && this.CurrentPackage.HearingInstrument.EarSide == Cloud.Earside.Right))
            {
                title = new StringsIds("RFUInstallationTitlePrepare");
            }
            else
            {
                title = new StringsIds("RFUInstallationLeftSucceeded");
            }
            var elements = new PageElementViewModel[]
                               {
                                 CreateHeaderTopSpace(),
                                 this.headerTitleElement =
                                 MessagePageElementViewModel.CreateCaptionHeaderWithText(title),
                                 this.headerMessageElement =
                                     MessagePageElementViewModel.CreateHeaderMessageWithText(
                                         (this.CurrentPackage.HearingInstrument.EarSide == Cloud.Earside.Left) ? 
                                         new StringsIds("RFUInstallationBodyPrepare") : 
                                         new StringsIds("RFUInstallationTitleRightInstall") ),
                                 new DividerPageElementViewModel
                                 {
                                     Height = 14,
                                     BackgroundColor =
                                         SharedThemeManager.LightTheme.Background
                                 },
                                 MessagePageElementViewModel.CreateDefaultCenteredWithText(
                                     new StringsIds("EntryflowPrepareRebootTitle").Format(this.CurrentSideLabel.Text)),
                                 ImagePageElementViewModel.CreateWithImage("place_near_mobile", null, ViewContentMode.Center),
                                 new DividerPageElementViewModel
                                 {
                                     Height = 5,
                                     BackgroundColor =
                                         SharedThemeManager.LightTheme.Background,
                                     IndentationLevel = -1
                                 },
                                 MessagePageElementViewModel.CreateDefaultCenteredWithText(
                                     new StringsIds("ROSInstallNewFittingPlaceFreshBatteriesSingle")).Bolded(),
                             };

            return elements;
        }

        /// <summary>
        /// Creates the control buttons shown during the install tips phase.
        /// </summary>
        /// <returns>The created list of control buttons.</returns>
        private IEnumerable<ToolbarButtonViewModel> CreateInstallTipsButtons()
        {
            yield return new ToolbarButtonViewModel
            {
                ButtonType = ToolbarButtonType.Standard,
                Click = new SimplePageButtonCommand(
                    vm => { this.Model.Evaluate(this, "ShowingInstallTipsCompleted"); }, 
                    vm => true),
                HorizontalAlignment = Alignment.Center,
                Label = new LabelViewModel
                {
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActiveCenter,
                    Text = new StringsIds("RemoteOptimizationRFXInstallationButtonInstall")
                }
            };

            // Cancel is offered only before the first package is installed. Once one ear has been
            // updated, the flow cannot be cancelled from the tips screen.
            if (this.CurrentPackageIndex == 0)
            {
                yield return this.ViewModel.CreateCancelButton();
            }
        }

        private enum ErrorElementsType
        {
            None,
            BatteryFailure_6F
        }

        /// <summary>
        /// Creates the key UI elements shown during the failed phase.
        /// </summary>
        /// <returns>The created list of key UI elements.</returns>
        private PageElementViewModel[] CreateErrorElements(ErrorElementsType type = ErrorElementsType.None)
        {
            StringsIds failedTitle = new StringsIds("RFUInstallationFailedTitle");
            // This sets Success to true as a side effect. Only the final branch below clears it
            // again.
            this.UpdateCenterIcon(CreateErrorIcon());

            StringsIds failedMsg;
            StringsIds failedHCPTitle;
            StringsIds failedHCPText;

            // The branches are checked in priority order. A failed restore comes first, then low
            // battery, then an invalid certificate. After that, a partial update (index > 0) is
            // handled, and otherwise the case of nothing installed with a rollback.
            if (this.RestoreFailed)
            {
                failedMsg = new StringsIds("RFUInstallationFailedText2")
                    .Format(this.CurrentSideLabel.Text);
                failedHCPTitle = new StringsIds("RFUUltimateErrorContactHCPLabel");
                failedHCPText = (this.IsBinaural
                                     ? new StringsIds("RFUInstructionsHCPContact")
                                     : new StringsIds("RFUInstructionsHCPContactSingle"));
            }
            else if (type == ErrorElementsType.BatteryFailure_6F ||
                     (!this.CriticalErrorHasOccurred
                      && this.Error != null && this.FirmwareUpdateError != null
                      && this.FirmwareUpdateError.IdleStatus == FirmwareUpdateManagerFirmwareUpdateIdleStatus.LowBattery))
            {
                failedMsg = new StringsIds("RFUInstallationResumeUnsuccessfulBody1");
                failedHCPTitle = this.IsBinaural
                                     ? new StringsIds("RFUInstallationErrorRestartHA")
                                     : new StringsIds("RFUInstallationErrorRestartHASingle");
                failedHCPText = this.IsBinaural
                                    ? new StringsIds("RFUInstallationErrorAllNormalText")
                                    : new StringsIds("RFUInstallationErrorAllNormalTextSingle");
            }
            else if (this.Error != null 
                && this.FirmwareUpdateError != null
                && this.FirmwareUpdateError.IdleStatus == FirmwareUpdateManagerFirmwareUpdateIdleStatus.InvalidCertificate)
            {
                failedMsg = new StringsIds("RFUInstallationFailedText");
                failedHCPTitle = new StringsIds("CompatibilityHeader2");
                failedHCPText = this.IsBinaural
                                    ? new StringsIds("RFUInstallationFailedGN")
                                    : new StringsIds("RFUInstallationFailedGNSingle");
            }
            else if(this.CurrentPackageIndex > 0)
            {
                failedMsg = new StringsIds("RFUInstructionsOldVersionErrorText");
                failedHCPTitle = new StringsIds("RFUUltimateErrorContactHCPLabel");
                failedHCPText = (this.IsBinaural
                                     ? new StringsIds("RFUInstructionsHCPContact")
                                     : new StringsIds("RFUInstructionsHCPContactSingle"));
            }
            else
            {
                failedMsg = new StringsIds("RFUInstallationFailedText");
                failedHCPTitle = new StringsIds("CompatibilityHeader2");
                failedHCPText = this.IsBinaural
                                    ? new StringsIds("RFUInstallationFailedWithSuccessfulRollbackBodyText")
                                    : new StringsIds("RFUInstallationFailedWithSuccessfulRollbackBodyTextSingle");
                // Here no package finished, so all icons are shown as standby and untinted. The
                // success flag set by UpdateCenterIcon is cleared again.
                this.SetConnectionStatus(
                    HearingInstrumentState.Standby,
                    HearingInstrumentState.Standby,
                    false);

                // Overriding the default here
                this.connectionProgressElement.ConnectionStatus.Success = false;
            }

            var elements = new PageElementViewModel[]
                               {
                                   CreateHeaderTopSpace(),
                                   this.headerTitleElement =
                                   MessagePageElementViewModel.CreateCaptionHeaderWithText(failedTitle),
                                   this.headerMessageElement =
                                   MessagePageElementViewModel.CreateHeaderMessageWithText(failedMsg),
                                   this.connectionProgressElement,
                                   new DividerPageElementViewModel
                                   {
                                       Height = 8,
                                       BackgroundColor =
                                           SharedThemeManager.LightTheme.Background,
                                       IndentationLevel = -1
                                   },
                                   CreateHeaderTopSpace(),
                                   MessagePageElementViewModel.CreateCaptionHeaderWithText(failedHCPTitle),
                                   MessagePageElementViewModel.CreateHeaderMessageWithText(failedHCPText)
                               };

            return elements;
        }

        protected void SetConnectionStatus(
            HearingInstrumentState activeState,
            HearingInstrumentState otherState,
            bool tintCurrent = true)
        {
            logger.Trace("Setting active state to {0} and other to {1}", activeState, otherState);
            GNColor? tint = default(GNColor?);
            if (tintCurrent)
            {
                tint = SharedThemeManager.LightTheme.Brand;
            }

            // Only the package at CurrentPackageIndex gets activeState and the brand tint. Every
            // other package gets otherState with no tint. Any side that is not Left is treated as
            // right.
            for (var i = 0; i < this.packages.Length; i++)
            {
                var package = this.packages[i];
                if (i == this.CurrentPackageIndex)
                {
                    this.connectionProgressElement.UpdateDisplay(
                        package.HearingInstrument.EarSide == Cloud.Earside.Left ? HearingInstrumentSide.Left : HearingInstrumentSide.Right,
                        activeState,
                        tint);
                }
                else
                {
                    this.connectionProgressElement.UpdateDisplay(
                        package.HearingInstrument.EarSide == Cloud.Earside.Left ? HearingInstrumentSide.Left : HearingInstrumentSide.Right,
                        otherState);
                }
            }
        }

        protected static IconViewModel CreateSuccessIcon()
        {
            var successIcon = new IconViewModel
            {
                IconName = "con_middle_person_check",
                NormalColor = SharedThemeManager.LightTheme.Success
            };

            return successIcon;
        }

        protected static IconViewModel CreateErrorIcon()
        {
            var errorIcon = new IconViewModel
            {
                IconName = "con_middle_fail",
                NormalColor = SharedThemeManager.LightTheme.Alert
            };

            return errorIcon;
        }
    }
}
