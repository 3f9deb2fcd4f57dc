/*
 * Final page of the RSR request flow; it shows whether the request was sent or failed to submit.
 * OnInitComplete records the outcome in the flow state and saves it once. It then picks the footer
 * close button from the root views stored on RsrFlowManager: the resend root, then the
 * request-from-empty root, and otherwise a default close that may offer a rollback. CreateItems
 * builds a fixed list of page elements. Blank text entries separate the header, image, bold text
 * and auto-reply line. The item getters all treat demo mode, or any status other than
 * SubmitFailed, as success.
 */
namespace Gandalf.ROS.RSR
{
    using System;
    using System.Threading.Tasks;
    using Classes;
    using Cloud;
    using Common;
    using Gandalf.ROS.Common;
    using MvvmCross.Platform;
    using CyveZo.XPlatform.CloudCommonData;
    using RSRStatus = Cloud.RSRStatus;
    using ViewModels;
    using ViewModels.Common;
    using ViewModels.Common.Pages;
    using static UITestIDs;

    /// <summary>
    /// Results Page view model.
    /// </summary>
    public class ResultsPageViewModel : RsrPageViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResultsPageViewModel"/> class.
        /// </summary>
        public ResultsPageViewModel()
            : base()
        {
            // The footer button added in OnInitComplete is this page's way out, since back
            // navigation is hidden.
            this.HidesBackNavigation = true;
        }

        /// <inheritdoc />
        protected override void OnInitComplete()
        {
            base.OnInitComplete();
            // The state is written only while it still has its default value, so reopening the
            // page keeps the outcome already saved; demo mode never writes it.
            if (!this.IsInDemoMode && this.StateData.FlowState == default(RsrFlowState))
            {
                // SubmitFailed maps to Failed, and every other status maps to Sent.
                this.StateData.FlowState = this.StateData.Response.Status is RSRStatus.SubmitFailed ? RsrFlowState.Failed : RsrFlowState.Sent;
                this.StateDataManager.SaveFlow(this.StateData);
            }

            ToolbarButtonViewModel closeButtonViewModel;

            // The resend root is checked before the request-from-empty root, and the first one
            // that is non-null decides the button.
            if (RsrFlowManager.RsrResendRootViewModel is not null)
            {
                var command = new SimplePageButtonCommand(
                    vm =>
                    {
                        this.Close(this);
                        this.Close(RsrFlowManager.RsrResendRootViewModel);
                        // Clearing the static reference stops a later results page from taking
                        // this branch again.
                        RsrFlowManager.RsrResendRootViewModel = null;
                    },
                    vm => true);

                var imageButtonLabel = CreateBoldButtonLabel(new StringsIds("RemoteOptimizationRFXInstallationLabelCloseAfterInstall"));

                closeButtonViewModel = this.CreateButton(command, imageButtonLabel, alignment: Alignment.Center, iconAlignment: Alignment.Left);
            }
            else if (RsrFlowManager.RsrRequestFromEmptyRootViewModel is not null)
            {
                var command = new SimplePageButtonCommand(
                    vm =>
                    {
                        // The launcher parent is read before CancelFlow runs and is closed only if
                        // one was recorded.
                        var launcherParent = this.StateData?.LauncherParent;
                        this.CancelFlow();
                        if (launcherParent is not null)
                        {
                            this.Close(launcherParent);
                        }

                        this.Close(RsrFlowManager.RsrRequestFromEmptyRootViewModel);
                        RsrFlowManager.RsrRequestFromEmptyRootViewModel = null;
                    },
                    vm => true);

                var imageButtonLabel = CreateBoldButtonLabel(new StringsIds("RemoteOptimizationRFXInstallationLabelCloseAfterInstall"));

                closeButtonViewModel = this.CreateButton(command, imageButtonLabel, alignment: Alignment.Center, iconAlignment: Alignment.Left);
            }
            else
            {
                var dialog = new ROSDialogViewModel();
                // Rollback is offered only if all four conditions hold; for example, a flow
                // started from FPR with a Worse comparison still gets the plain close button in
                // demo mode.
                if (this.StateData.StartedFromFPR
                    && this.StateData.ComparisonValue == FittingComparisonValue.Worse
                    && !this.IsInDemoMode
                    && dialog.CheckIfAnyRfxAvailable())
                {
                    closeButtonViewModel = this.CreateCloseButton(this.CloseAndStartRollback);
                }
                else
                {
                    closeButtonViewModel = this.CreateCloseButton(this.StartNavigationDialogAsync);
                }
            }

            this.Footer.AddButton(closeButtonViewModel);
        }

        private async void StartNavigationDialogAsync()
        {
            // The page closes first; the turn-on-notifications dialog appears only if the settings
            // check returns false.
            this.Close(this);
            Managers.NotificationPermission.INotificationPermissionManager notif = Mvx.GetSingleton<Managers.NotificationPermission.INotificationPermissionManager>();
            if (!await notif.CheckNotificationSettingsStatus())
            {
                await notif.ShowTurnOnNotificationsDialog();
            }
        }

        private void CloseAndStartRollback()
        {
            this.Close(this);
            this.ShowRollbackDialog();
        }

        /// <inheritdoc />
        protected override async Task<PageElementViewModel[]> CreateItems()
        {
            // Task.FromResult wraps an array that is built synchronously. The last line uses fixed
            // demo text in demo mode, and otherwise the response's AutoReplyMessage.
            return await Task.FromResult(new PageElementViewModel[]
            {
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultCenteredWithText(this.GetHeaderText()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                ImagePageElementViewModel.CreateWithImage(this.GetImageName(), this.GetImageColor(), ViewContentMode.Center),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultCenteredAndBoldWithText(this.GetTextInBold()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateItalicsWithText(this.IsInDemoMode
                    ? new StringsIds("ROSNewRSRResultPageLabelDemoAutoReply")
                    : new StringsIds(AutoReplyMessage, this.StateData.Response.AutoReplyMessage)),
            });
        }

        private StringsIds GetHeaderText()
        {
            // Example: with status SubmitFailed outside demo mode this returns the failed title;
            // in demo mode it always returns the success header.
            return this.IsInDemoMode || this.StateData.Response.Status is not RSRStatus.SubmitFailed ? new StringsIds("ROSNewRSRResultsSuccessfulHeader") : new StringsIds("ROSNewRSRResultsTitleSubmitFailed");
        }

        private StringsIds GetTextInBold()
        {
            // In the failed case the bold line is an empty text.
            return this.IsInDemoMode || this.StateData.Response.Status is not RSRStatus.SubmitFailed ? new StringsIds("ROSNewRSRSuccessfulHCPMessageHeader") : new StringsIds();
        }

        private string GetImageName()
        {
            return this.IsInDemoMode || this.StateData.Response.Status is not RSRStatus.SubmitFailed ? "con_middle_check_l" : "con_alert_m";
        }

        private GNColor GetImageColor()
        {
            return this.IsInDemoMode || this.StateData.Response.Status is not RSRStatus.SubmitFailed ? SharedThemeManager.LightTheme.Success : SharedThemeManager.LightTheme.Alert;
        }
    }
}
