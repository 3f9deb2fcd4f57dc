/*
 * Shows the details page for one remote fine-tuning item, looked up by RftId in the RFT cache.
 * CreateItems drives the page. In demo mode it fills in fixed data. Otherwise it checks the remote
 * service, and DownloadRFT refreshes the item's status and fetches its details once, saving the
 * cache and sending a NewNotification status back to the cloud as NotStarted. The page is then
 * built from the RFT rows, any linked RSR questionnaire and a Continue button that launches the
 * install flow. A failure gives error items, a Retry button and a one-second pause before the next
 * attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.Extensions;
using Gandalf.Helpers;
using Gandalf.ROS.Common;
using Gandalf.ROS.InstallRfx;
using MvvmCross.Core.ViewModels;
using Resources;
using Cloud;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Common.Pages;
using Newtonsoft.Json;
using CyveZo.App.Tracking.Gandalf.Extensions;
using CloudRFTStatus = Cloud.RFTStatus;
using ViewType = CyveZo.App.Tracking.Gandalf.Events.ViewType;

namespace Gandalf.ROS
{
    public class RFTDetailsViewModel : ROSDetailsViewModel
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RFTDetailsViewModel>();
        /// <summary>
        /// Set after a failed load so that the next CreateItems, normally from Retry, waits one
        /// second before trying again; that next run clears it.
        /// </summary>
        private volatile bool delayCreateItems;

        /// <summary>
        /// Details shown on the page. CreateRFTElements reads its DispenserMsg. It is filled from
        /// demo data, from a fresh download, or from vm.DetailsInfo once DownloadRFT returns.
        /// </summary>
        private RFXDataInfo DetailsInfo
        {
            get;
            set;
        }

        #region Ctor

        public RFTDetailsViewModel()
        {
            WizardStatusViewModel.ShowView = false;
            WizardStatusViewModel.AddBackButton(this);
            Tracker.NavigationEvent().NavigatedTo(ViewType.RfxDetails);
        }

        #endregion

        /// <summary>
        /// Order matters here: DetailsInfo is copied from vm after DownloadRFT because
        /// CreateRFTElements reads it. When the download only marked the item Error, vm.DetailsInfo
        /// can be null, and the ?. access then yields a null dispenser text. Network errors reach
        /// the catches below because DownloadRFT rethrows them.
        /// </summary>
        protected override async Task<PageElementViewModel[]> CreateItems()
        {
            HIUpdateItemViewModel vm = RftCache.GetByRftId(RftId);

            ICloudManager cm = await Singleton.Get<ICloudManager>();
            try
            {
                if (delayCreateItems)
                {
                    delayCreateItems = false;
                    // The one-second pause is taken only on the first call after a failure.
                    await Task.Delay(1000);
                }

                if (DemoModeHelper.IsInDemoMode)
                {
                    CreateDemoModeData(vm);
                }
                else
                {
                    // The service check comes before any download. When it fails, the footer is
                    // emptied so that no earlier Continue or Retry button remains.
                    if (!await cm.Register.IsRemoteOptimizationServiceAvailableAsync())
                    {
                        Footer.ButtonList.Clear();
                        return RosStylingHelper.CreateCloudUnavailableElements().ToArray();
                    }

                    await DownloadRFT(vm, cm);
                    DetailsInfo = vm.DetailsInfo;
                }

                // Update title
                switch (vm.RFXInfo.RFTStatus)
                {
                    // Installed, Error, Aborted, Completed and Unknown get a default-constructed
                    // title; any other status, NotStarted for example, gets the
                    // prepare-installation title.
                    case CloudRFTStatus.Unknown:
                    case CloudRFTStatus.Installed:
                    case CloudRFTStatus.Error:
                    case CloudRFTStatus.Aborted:
                    case CloudRFTStatus.Completed:
                        Title.Text = new StringsIds();
                        break;

                    default:
                        Title.Text = new StringsIds(nameof(StringsIds.RemoteOptimizationRFXInstallationTitlePrepare));
                        break;
                }

                var result = CreateRFTElements(vm);

                // Only items linked to an RSR get the questionnaire section appended to result.
                if (!string.IsNullOrWhiteSpace(vm.RFXInfo.RSRId))
                {
                    await DisplayLinkedRSR(vm, result);
                }

                DisplayButtons(vm);

                return result.ToArray();
            }
            catch (Exception ex) when (ex is NoNetworkException || ex is WebException)
            {
                logger.Error(ex, "Failed to download RFT/RSR");
                // Each catch sets the delay flag and swaps the footer to a single Retry button, so
                // the retried load pauses for a second.
                delayCreateItems = true;
                ConfigureButtonsForDownloadError();
                return CreateExceptionItems(new StringsIds(nameof(StringsIds.ROSExceptionAlertMessageNoNetwork)));
            }
            catch (TaskCanceledException ex)
            {
                logger.Error(ex, "Timed out when downloading RFT/RSR");
                delayCreateItems = true;
                ConfigureButtonsForDownloadError();
                // careful here - one of the causes (and the most common one) of TaskCanceledException is
                // disruption with internet connection before request is finished
                if (!cm.IsCloudAvailable)
                {
                    return CreateExceptionItems(new StringsIds(nameof(StringsIds.ROSExceptionAlertMessageNoNetwork)));
                }
                else
                {
                    return CreateExceptionItems(new StringsIds(nameof(StringsIds.ROSExceptionAlertMessageRetrieveData)));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to download RFT/RSR");
                delayCreateItems = true;
                ConfigureButtonsForDownloadError();
                if (!cm.IsCloudAvailable)
                {
                    return CreateExceptionItems(new StringsIds(nameof(StringsIds.ROSExceptionAlertMessageNoNetwork)));
                }
                else
                {
                    return CreateExceptionItems(new StringsIds(nameof(StringsIds.ROSExceptionAlertMessageRetrieveData)));
                }
            }
        }

        private void ConfigureButtonsForDownloadError()
        {
            Footer.ButtonList.Reload(new ToolbarButtonViewModel[]
                {
                CreateRetryButton()
                });
        }

        /// <summary>
        /// Retry first reloads the list with loading placeholders, then replaces them with a fresh
        /// CreateItems result, which honours the delay flag set by the failure. Its can-execute
        /// check always returns true.
        /// </summary>
        private ToolbarButtonViewModel CreateRetryButton()
        {
            SimplePageButtonCommand command = new SimplePageButtonCommand(async vm =>
            {
                // Show a list view with disabled items.
                Items.Reload(CreateLoadingItems());

                Items.Reload(await CreateItems());
            },
            vm => true);

            return CreateButton(cmd: command, label: CreateAlternateButtonLabel(new StringsIds(nameof(StringsIds.RemoteOptimizationRFXInstallationRetryButtonText))));
        }

        /// <summary>
        /// Marks the item NotStarted so that DisplayButtons offers Continue, attaches fixed details
        /// to it and persists them in the cache.
        /// </summary>
        private void CreateDemoModeData(HIUpdateItemViewModel vm)
        {
            vm.RFTStatus = CloudRFTStatus.NotStarted;

            DetailsInfo = new RFXDataInfo()
            {
                DispenserMsg = Strings.ROSNewRSRResultPageLabelDemoNewSettingsSentDispenserReply,
                ID = "Dummy RFT Details ID",
                Status = RSRStatus.Temporary,
            };

            vm.DetailsInfo = DetailsInfo;

            RftCache.Save();
        }

        /// <summary>
        /// Builds a fixed set of message rows followed by the received-date row. From vm only
        /// ReceivedDateText is used; the dispenser text comes from DetailsInfo.
        /// </summary>
        private List<PageElementViewModel> CreateRFTElements(HIUpdateItemViewModel vm)
        {
            ReceivedPageElementViewModel received = new ReceivedPageElementViewModel(null,
                                                                                     new StringsIds(UITestIDs.RtfElements, vm.ReceivedDateText),
                                                                                     SharedThemeManager.LightTheme.Background);

            return new List<PageElementViewModel>
            {
                MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                MessagePageElementViewModel.CreateHeaderWithText(new StringsIds(nameof(StringsIds.ROSRftDetailsTitleNewHearingAidSettings))),
                MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds(UITestIDs.DispenserMessage, DetailsInfo?.DispenserMsg)),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                received
            };
        }

        /// <summary>
        /// Only a NotStarted item gets a Continue button; any other status empties the footer.
        /// </summary>
        private void DisplayButtons(HIUpdateItemViewModel vm)
        {
            MvxCommand<string> command = null;
            if (vm.RFTStatus == CloudRFTStatus.NotStarted)
            {
                command = new MvxCommand<string>(unused =>
                {
                    PageViewModelInitArguments args = CreateInitArgs(PageViewModelAction.Apply);

                    // Each tap starts a new flow state under a fresh Guid and links it back to
                    // this page. It stores a JSON-cloned copy of vm plus the cached roll-back
                    // data, so changes made in the flow land on the copy and not on the cached
                    // item. The flow id reaches InstallGuideViewModel through args.
                    StateData = StateDataManager.StartNew(Guid.NewGuid());
                    StateData.LauncherParent = this;

                    args.FlowId = StateData.Id;
                    StateData.InstallData = RftInstallationData.Create(vm);

                    ShowViewModel<InstallGuideViewModel>(args);
                });
            }

            if (command != null)
            {
                ToolbarButtonViewModel button = ButtonViewModelFactory.CreateToolbarButton(string.Empty,
                                                                                           new StringsIds(nameof(StringsIds.ROSRftDetailsContinueButton)),
                                                                                           command,
                                                                                           ColorStyles.Light);

                // Replaces the factory label with the alternate-style label for the same text.
                button.Label = CreateAlternateButtonLabel(button.Label.Text);

                Footer.ButtonList.Reload(new ToolbarButtonViewModel[]
                                         {
                                             button
                                         });
            }
            else
            {
                Footer.ButtonList.Clear();
            }
        }

        /// <summary>
        /// Works in two steps: it refreshes the status from the cloud list, then fetches the
        /// details if none are cached. Network, web and timeout errors are rethrown so that
        /// CreateItems can choose the message. Any other failure marks the item Error, updates the
        /// badge and returns.
        /// </summary>
        private async Task DownloadRFT(HIUpdateItemViewModel vm, ICloudManager cm)
        {
            try
            {
                // We need to check new RFT status first
                var items = await cm.RFT.GetRFTDataItemsAsync();
                RFXInfo rftInfo = items.FirstOrDefault(x => x.RFTID == RftId);
                if (rftInfo != null)
                {
                    // A local Installed, Error, Aborted or Completed status is kept over the
                    // cloud's value. For example, a locally Completed item stays Completed even if
                    // the list reports NotStarted.
                    if (!IsRftAlreadyOpen(vm))
                    {
                        vm.RFTStatus = rftInfo.RFTStatus;
                    }
                }
                else
                {
                    // An id missing from the cloud list marks the item Error and skips the details
                    // download.
                    vm.RFTStatus = CloudRFTStatus.Error;
                    return;
                }
            }
            catch (Exception e) when (e is NoNetworkException || e is WebException || e is TaskCanceledException)
            {
                // rethrow exception to show correct error message later
                throw;
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to GetRFTDataItemsAsync with exception");
                HandleDownloadException(vm);
                return;
            }

            if (vm.DetailsInfo == null)
            {
                try
                {
                    DetailsInfo = await cm.RFT.GetRFTDataAsync(RftId);
                }
                catch (Exception e) when (e is NoNetworkException || e is WebException || e is TaskCanceledException)
                {
                    // rethrow exception to show correct error message later
                    throw;
                }
                catch (Exception e)
                {
                    logger.Error(e, "Failed to GetRFTDataAsync with exception");
                    HandleDownloadException(vm);
                    return;
                }

                // The status is captured before the local change, so the cloud update below still
                // sees NewNotification. Opening the details turns NewNotification into NotStarted
                // locally; the cache is saved and the badge recomputed before the cloud is told.
                CloudRFTStatus downloadedStatus = vm.RFTStatus;
                if (vm.RFTStatus == CloudRFTStatus.NewNotification)
                {
                    vm.RFTStatus = CloudRFTStatus.NotStarted;
                }

                vm.DetailsInfo = DetailsInfo;

                RftCache.Save();
                // Reset badge
                ROSCacheHelper.UpdateNotificationsCount();

                if (downloadedStatus == CloudRFTStatus.NewNotification)
                {
                    // Update cloud
                    await cm.RFT.SetRFTStatusAsync(RftId, CloudRFTStatus.NotStarted);
                }
            }
        }

        /// <summary>
        /// Marks the item Error and recomputes the badge count. The caller then returns normally,
        /// so the page is still built.
        /// </summary>
        private static void HandleDownloadException(HIUpdateItemViewModel vm)
        {
            vm.RFTStatus = CloudRFTStatus.Error;

            ROSCacheHelper.UpdateNotificationsCount();
        }

        private async Task DisplayLinkedRSR(HIUpdateItemViewModel vm, List<PageElementViewModel> result)
        {
            // Finds the RSR in the cache by the RFT's RSRId; when none is found, nothing is added.
            RsrViewModel rsr = RsrCache.FindLinkedRsr(vm.RFXInfo.RSRId);

            if (rsr != null)
            {
                if (!DemoModeHelper.IsInDemoMode)
                {
                    if (rsr.Questionnaire == null || rsr.Questionnaire.Questions == null)
                    {
                        // The left instrument is used, or the right one when the left is null. The
                        // fetch with true as its last argument supplies the questionnaire, which
                        // is then cached so later visits skip the call.
                        HearingInstrumentInfo hi = vm.RFXInfo.HiLeft ?? vm.RFXInfo.HiRight;
                        RSRDetailsInfo details = await CloudManager.RSR.GetRSRDetailsAsync(vm.RFXInfo.RSRId,
                                                                                            hi.GetCloudHIID(),
                                                                                            hi.GetCloudBluetoothAddress(),
                                                                                            true);

                        rsr.Questionnaire = details.Questionnaire;
                        RsrCache.Save();
                    }
                }

                RosStylingHelper.AddQuestionnaireElements(rsr.Questionnaire,
                                                          rsr.RsrData.ReceivedDate,
                                                          result);
            }
        }

        private PageViewModelInitArguments CreateInitArgs(PageViewModelAction action)
        {
            return new PageViewModelInitArguments
                   {
                       RfxId = RftId,
                       ItemType = HIUpdateItemType.RFT,
                       InstallAction = action,
                   };
        }

        /// <summary>
        /// Lists the statuses that DownloadRFT must not overwrite with the cloud's value.
        /// </summary>
        private static bool IsRftAlreadyOpen(HIUpdateItemViewModel vm)
        {
            switch (vm.RFTStatus)
            {
                case CloudRFTStatus.Installed:
                case CloudRFTStatus.Error:
                case CloudRFTStatus.Aborted:
                case CloudRFTStatus.Completed:
                    return true;
                default:
                    return false;
            }
        }
    }
}
