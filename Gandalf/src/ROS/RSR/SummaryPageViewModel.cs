/*
 * Drives the summary step of a remote fitting request: it shows the request summary with editable
 * title and message boxes, then sends the request to the cloud and moves to the results page. The
 * constructor wires the send command, and the page base then calls CreateItems,
 * OnItemsCreatedAsync and OnInitComplete, which together pick between the new-request layout and
 * the retry layout for a failed request. Sending runs with a 30-second timeout. Afterwards the
 * finally block keeps the cached list of failed requests in step with the outcome, adding the
 * request after a failure and removing it after a successful retry.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cloud;
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Model;
using MvvmCross.Core.ViewModels;
using CyveZo.App.Tracking.Gandalf.Extensions;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Gandalf.ROS.RSR
{
    [NavigationFlow.NavigationFlow(true)]
    public class SummaryPageViewModel : RsrPageViewModel
    {
        /// <summary>
        /// Used only to log the exception raised while checking whether the remote optimization
        /// service is available.
        /// </summary>
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<SummaryPageViewModel>();

        private const int MaxTitleLength = 20;
        private const int MaxMessageLength = 500;

        /// <summary>
        /// Enabled only while CanSendToDispenser allows it, and re-checked on every edit of the
        /// custom message and before and after each send.
        /// </summary>
        private SimplePageButtonCommand sendToDispenserCommand;
        private ToolbarButtonViewModel sendToDispenserButtonViewModel;
        private TextEntryPageElementViewModel customTitle;
        /// <summary>
        /// This first instance only lets the constructor subscribe to text changes; CreateItems
        /// replaces it with one that holds the message stored in StateData.
        /// </summary>
        private LargeTextEntryPageElementViewModel customMessage = new LargeTextEntryPageElementViewModel(null, StringsIds.RosNewRsrCustomMessageTemplateText) { MaxLength = MaxMessageLength, BorderWidth = 1 };

        /// <summary>
        /// Set in OnInitComplete when the page opens for an existing request, which stops the inner
        /// send from saving the flow a second time.
        /// </summary>
        private bool isRetry = false;

        public SummaryPageViewModel()
        {
            // With this set, the last footer button (the send button, when it is added) shows a
            // spinner while the page is busy.
            ShowSpinnerOnLastButton = true;

            sendToDispenserCommand = new SimplePageButtonCommand(async (m) => await SendToDispenser(this), (m) => CanSendToDispenser(this));
            sendToDispenserButtonViewModel = CreateButton(sendToDispenserCommand, CreateAlternateButtonLabel(StringsIds.ROSNewRSRButtonSendToDispenser));

            // Any edit to the message re-evaluates CanSendToDispenser, since a problem marked
            // Other needs a non-blank message before it can be sent.
            customMessage.TextViewModel.PropertyChanged += CustomMessage_PropertyChanged;

            // A loading placeholder stays in place until CreateItems returns the real elements.
            Elements.Reload(new[] { new LoadingViewModel() { Message = StringsIds.RemoteOptimizationRFXDetailsLoadingMessage } });
        }

        /// <summary>
        /// Volatile because CreateItems writes it after awaits, and OnItemsCreatedAsync then reads
        /// it.
        /// </summary>
        private volatile bool isRosDisabled = false;

        protected override void OnItemsCreatedAsync()
        {
            base.OnItemsCreatedAsync();

            // When the service is unavailable, CreateItems has already cleared the footer, so no
            // send button is added.
            if (!isRosDisabled)
            {
                Footer.AddButton(sendToDispenserButtonViewModel);
            }
        }

        protected override void OnInitComplete()
        {
            base.OnInitComplete();

            // Any state other than New, including a null StateData, is treated as a retry of an
            // earlier request.
            if (StateData != null && StateData.FlowState == RsrFlowState.New)
            {
                Footer.AddButton(CreateGoToPreviousButton(Alignment.Left));
                Footer.AddButton(CreateRsrCancelButtonWithConfirmation());
            }
            else
            {
                Title.Text = StringsIds.ROSNewRSRTitleFailed;
                sendToDispenserButtonViewModel.Label.Text = StringsIds.ROSNewRSRButtonRetrySendToDispenser;
                isRetry = true;
                // Registers this page as the root of the resend flow so the flow manager can
                // return to it.
                RsrFlowManager.RsrResendRootViewModel = this;
            }

            if (StateData != null && StateData.FlowState == RsrFlowState.Failed)
            {
                // Reuses the existing wizard header if there is one, otherwise creates a light
                // one; either way it gets a back button and this page's title.
                if (WizardStatusViewModel == null)
                {
                    Header = new Gandalf.ViewModels.Common.WizardStatusViewModel(null);
                    Header.ColorStyle = ColorStyles.Light;
                    Header.AddBackButton(this);
                    Header.Title = Title;
                }
                else
                {
                    Header = WizardStatusViewModel;
                    Header.AddBackButton(this);
                    Header.Title = Title;
                }
                // Cleared so the wizard status is no longer shown separately; the header has taken
                // its place.
                WizardStatusViewModel = null;
            }
        }

        protected async override Task<PageElementViewModel[]> CreateItems()
        {
            customTitle = new TextEntryPageElementViewModel(StateData.Title) { MaxLength = MaxTitleLength };

            // The availability check runs only for failed requests, because only those offer a
            // retry send from this page.
            if (StateData != null && StateData.FlowState == RsrFlowState.Failed)
            {
                var cloud = await Singleton.Get<ICloudManager>();
                try
                {
                    var isAvailable = await cloud.Register.IsRemoteOptimizationServiceAvailableAsync();
                    isRosDisabled = !isAvailable;
                }
                catch (NoNetworkException)
                {
                    // No network is treated as unknown rather than unavailable, so the retry
                    // button stays and the user sees the network dialog instead.
                    isRosDisabled = false;

                    DialogViewModel.ShowDialog(StringsIds.ROSExceptionAlertTitleNoNetwork,
                                               StringsIds.ROSExceptionAlertMessageNoNetwork,
                                               uitestid: UITestIDs.DialogBoxNetworkIssue);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Could not determine if ROS is available or not because Cloud Manager threw exception");
                    isRosDisabled = true;
                }

                if (isRosDisabled)
                {
                    // Removes all footer buttons, so the user cannot retry while the service is
                    // unavailable.
                    Footer.ButtonList.Clear();

                    return RosStylingHelper.CreateCloudUnavailableElements().ToArray();
                }
            }

            if (customMessage != null && customMessage.TextViewModel != null)
            {
                // Unsubscribing from the old text box stops stale handlers from piling up when the
                // items are rebuilt.
                customMessage.TextViewModel.PropertyChanged -= CustomMessage_PropertyChanged;
            }

            customMessage = new LargeTextEntryPageElementViewModel(StateData?.Message, StringsIds.RosNewRsrCustomMessageTemplateText) { MaxLength = MaxMessageLength, BorderWidth = 1 };
            customMessage.TextViewModel.PropertyChanged += CustomMessage_PropertyChanged;

            // Entries built with an empty StringsIds act as blank spacer rows between the caption
            // headers.
            return await Task.FromResult(new PageElementViewModel[]
            {
                MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),
                MessagePageElementViewModel.CreateCaptionHeaderWithText(StringsIds.ROSNewRSRSummaryTitle.ToUpper()),
                MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),

                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultWithText(StateData.Summary),
                MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),

                MessagePageElementViewModel.CreateCaptionHeaderWithText(StringsIds.ROSNewRSRSummaryTitleRequestTitle),
                MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),

                customTitle,

                MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),

                MessagePageElementViewModel.CreateCaptionHeaderWithText(StringsIds.ROSNewRSRSummaryLabelDescriptionTitle),
                MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),
                customMessage
            });
        }

        /// <summary>
        /// Reported as the name of the view being left.
        /// </summary>
        protected override string LeaveView() => "Summary";

        private async Task SendToDispenser(RsrPageViewModel model)
        {
            // CanSendToDispenser returns false while IsBusy is set, so raising the change here
            // disables the button and blocks a double send.
            IsBusy = true;
            IsUsingNetwork = true;

            sendToDispenserCommand.RaiseCanExecuteChanged();
            try
            {
                // Copies the user's edits into the request before sending, so a failure caches the
                // latest title and message.
                if (StateData != null)
                {
                    StateData.Title = customTitle.TextViewModel.Text;
                    StateData.Message = customMessage.TextViewModel.Text;
                }

                var cancelTokenSource = new CancellationTokenSource();

                if (!CloudManager.IsCloudAvailable)
                {
                    DialogViewModel.ShowDialog(StringsIds.ROSExceptionAlertTitleNoNetwork,
                                               StringsIds.ROSExceptionAlertMessageNoNetwork,
                                               uitestid: UITestIDs.DialogBoxNetworkIssue);

                    // Returning here still runs the finally block, so the failed request is added
                    // to the cache.
                    StateData.FlowState = RsrFlowState.Failed;
                    return;
                }

                // The token source is handed to the helper along with the 30-second limit, so the
                // inner send can be cancelled through its token checks when the limit passes.
                await CancellationAndTimeoutHelper.Run(SendToDispenser(model, cancelTokenSource.Token), TimeSpan.FromSeconds(30), cancelTokenSource, true);
            }
            catch (NoDevicesConnectedException)
            {
                // A separate dialog for the case where no hearing instruments are connected.
                DialogViewModel.ShowDialog(StringsIds.ROSExceptionAlertTitleRequestFailedCaption2, StringsIds.ROSExceptionAlertTitleRequestFailed2, uitestid: UITestIDs.DialogBoxHiNotConnected);
                StateData.FlowState = RsrFlowState.Failed;
            }
            catch (Exception)
            {
                DialogViewModel.ShowDialog(StringsIds.ROSExceptionAlertTitleRequestFailed, StringsIds.ROSExceptionAlertMessageRequestFailed, uitestid: UITestIDs.DialogBoxNetworkIssue);
                StateData.FlowState = RsrFlowState.Failed;
            }
            finally
            {
                IsBusy = false;
                IsUsingNetwork = false;

                // A negative index means the request is not yet in the failed-request cache.
                var itemIndex = ROSCacheHelper.RsrRequestCache.Items.IndexOf(StateData);
                if (StateData.FlowState == RsrFlowState.Failed && itemIndex < 0)
                {
                    var _hearingModel = await Singleton.Get<IHearingModel>();
                    var isHearingSystemConnected = _hearingModel.LiveHearingSystem.HearingSystemFullyConnected();
                    // The hearing instrument IDs are stamped only when the system is fully
                    // connected and registration info exists; otherwise they keep their previous
                    // values.
                    if (isHearingSystemConnected && ROSCacheHelper.CloudManager.CurrentRegistrationInfo != null)
                    {
                        StateData.LeftHiIdAsString = ROSCacheHelper.CloudManager.CurrentRegistrationInfo.HILeftInfo?.HIIDAsString;
                        StateData.RightHiIdAsString = ROSCacheHelper.CloudManager.CurrentRegistrationInfo.HIRightInfo?.HIIDAsString;
                    }
                    ROSCacheHelper.RsrRequestCache.Items.Add(StateData);
                    ROSCacheHelper.RsrRequestCache.Save();
                }
                else if (itemIndex >= 0 && StateData.FlowState != RsrFlowState.Failed)
                {
                    ROSCacheHelper.RsrRequestCache.Items.RemoveAt(itemIndex);
                    ROSCacheHelper.RsrRequestCache.Save();
                }
                // Re-enables the button now that IsBusy is false, unless the message rule still
                // blocks it.
                sendToDispenserCommand.RaiseCanExecuteChanged();
            }
        }

        private async Task<bool> SendToDispenser(RsrPageViewModel model, CancellationToken cancelToken)
        {
            // The questionnaire is built from StateData, which should include the title and
            // message the outer send copied in.
            var questionnaire = StateData?.CreateQuestionnaire();

            // Resets a Failed request to New before sending, so a successful retry clears the
            // failed state the finally block checks.
            StateData.FlowState = RsrFlowState.New;

            if (!IsInDemoMode)
            {
                // Invoke the Remote optimizartion API
                var cm = await Singleton.Get<ICloudManager>();
                // Each cancellation check stops the remaining steps, such as saving, tracking and
                // navigation, once the timeout has cancelled the token.
                cancelToken.ThrowIfCancellationRequested();

                StateData.Response = await cm.RSR.SendRSRAsync(questionnaire, StateData.EarSide.ToCloudEarSide(), StateData.Title.Text, StateData.Message?.Text);
                cancelToken.ThrowIfCancellationRequested();
                await ROSCacheHelper.SynchronizeRsrCount();

                // Only a first send saves the flow with instrument IDs; a retry comes from the
                // failed-request cache, which the outer finally block updates.
                if (!isRetry && StateData != null)
                {
                    StateData.LeftHiIdAsString = cm.CurrentRegistrationInfo.HILeftInfo?.HIIDAsString;
                    StateData.RightHiIdAsString = cm.CurrentRegistrationInfo.HIRightInfo?.HIIDAsString;
                    cancelToken.ThrowIfCancellationRequested();
                    StateDataManager.SaveFlow(StateData);
                }
            }
            else
            {
                // In demo mode nothing is sent; a one-second pause stands in for the network call.
                await Task.Delay(1000);
            }

            if (StateData.FlowState != RsrFlowState.Failed)
            {
                cancelToken.ThrowIfCancellationRequested();
                Tracker.RSREvent().FittingRequestFinished("Success", "Success", StateData.TrackingSummary.Text);
                // Moves on to the results page only when the request did not fail.
                this.ShowViewModel<ResultsPageViewModel>(CreateNextPageArgs());
            } 
            else
            {
                cancelToken.ThrowIfCancellationRequested();
                Tracker.RSREvent().FittingRequestFinished("Fail", StateData.FlowState.ToString(), "Leave");
            }

            return true;
        }

        private bool CanSendToDispenser(RsrPageViewModel model)
        {
            if (IsBusy)
            {
                return false;
            }

            // A request without the Other problem flag needs no message, so it can be sent as soon
            // as the page is idle.
            if (!StateData.ProblemDefinition.HasFlag(RsrProblemDefinition.Other))
            {
                return true;
            }

            // For example, with Other set and a message of only spaces, this returns false and the
            // send button stays disabled.
            return customMessage.TextViewModel.Text != null && !string.IsNullOrWhiteSpace(customMessage.TextViewModel.Text.Text);
        }

        private void CustomMessage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Fires on any property change of the message text view model, not only text edits,
            // and simply re-checks whether sending is allowed.
            sendToDispenserCommand.RaiseCanExecuteChanged();
        }
    }
}
