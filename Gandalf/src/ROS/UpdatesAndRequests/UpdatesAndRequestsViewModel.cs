/*
 * Builds the list page of remote updates (RFT items) and requests (RSR items) for the hearing
 * system, showing either open or closed entries. CreateItems runs CreateItemsAsync under a
 * 30-second timeout; that method reconciles RftCache with the cloud, syncs RSR counts and then
 * builds the list from the caches through GetSortedItems. Failures become dialogs or placeholder
 * elements, and CreateItemsFailed then blocks UpdateItems until the next CreateItems. Changing
 * ActiveItemFilter rebuilds the list from the caches with no cloud calls. UpdateRestoreButton adds
 * or removes a footer restore button from cached rollback info, and CountsChanged tells listeners
 * to refresh badge counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cloud;
using Common;
using Common.ErrorHandling;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Model;

namespace Gandalf.ROS.UpdatesAndRequests
{
    public class UpdatesAndRequestsViewModel : RfxPageViewModel
    {
        public UpdatesAndRequestsViewModel()
        {
            // The page registers itself with RfxFlowManager before anything loads. The loading
            // placeholder goes up at once, so UpdateItems calls made before data arrive return
            // early. UpdateRestoreButton is async void and runs without being awaited.
            RfxFlowManager.RfxListViewModel = this;
            UpdateRestoreButton();
            ShowLoadingElements();

            WizardStatusViewModel.ShowView = false;
            Title = CreateTitle(new StringsIds("RemoteOptimizationRFXListTitle"));

            Tracker.NavigationEvent()
                   .NavigatedTo(ViewType.SuggestedChanges);

            ShrinkDeletButtonsCommand = new MvxCommand(ShrinkDeleteButtons);
        }

        public event EventHandler ActiveItemFilterChanged;
        public event EventHandler CountsChanged;

        /// <summary>
        /// The event is raised before the rebuild, which leaves the notification count and the
        /// restore button untouched.
        /// </summary>
        private void OnActiveItemFilterChanged()
        {
            ActiveItemFilterChanged.Raise(this);
            UpdateItems(false, false);
        }

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<UpdatesAndRequestsViewModel>();
        private ToolbarButtonViewModel restoreBtn;

        /// <summary>
        /// Only the two static instances exist because the constructor is private. IsClosed is
        /// matched against the IsClosed flag of cache items, and RsrStates selects RsrRequestCache
        /// entries by flow state: Sent and Failed when open, Closed when closed.
        /// </summary>
        public class ItemFilter
        {
            public static ItemFilter OpenFilter;
            public static ItemFilter ClosedFilter;

            public bool IsClosed;

            public RsrFlowState[] RsrStates;

            private ItemFilter()
            {
            }

            static ItemFilter()
            {
                OpenFilter = new ItemFilter
                {
                    IsClosed = false,
                    RsrStates = new[]
                    {
                        RsrFlowState.Sent,
                        RsrFlowState.Failed
                    }
                };

                ClosedFilter = new ItemFilter
                {
                    IsClosed = true,
                    RsrStates = new[]
                    {
                        RsrFlowState.Closed
                    }
                };
            }
        }

        private ItemFilter activeItemFilter = ItemFilter.OpenFilter;
        public ItemFilter ActiveItemFilter
        {
            get { return activeItemFilter; }
            // There is no equality check, so assigning the current filter again still rebuilds the
            // list.
            set
            {
                activeItemFilter = value;
                RaisePropertyChanged(nameof(ActiveItemFilter));
                OnActiveItemFilterChanged();
            }
        }

        /// <summary>
        /// Set when CreateItems ends without a real list. It makes UpdateItems return early until
        /// the next CreateItems resets it.
        /// </summary>
        private bool CreateItemsFailed { get; set; }

        /// <summary>
        /// Empty override; the title comes from the constructor.
        /// </summary>
        protected override void SetAutomaticTitle()
        {
        }

        protected override async Task<PageElementViewModel[]> CreateItems()
        {
            PageElementViewModel[] items = null;
            CreateItemsFailed = false;
            try
            {
                // The token source goes to the helper along with the token-aware task.
                // CreateItemsAsync checks that token twice between cloud steps.
                var cts = new CancellationTokenSource();
                items = await CancellationAndTimeoutHelper.Run(CreateItemsAsync(cts.Token), TimeSpan.FromSeconds(30), cts);
            }
            catch (Exception ex) when (ex is NoNetworkException
            || ex is WebException
            || ex is HttpRequestException)
            {
                // Network errors leave items null, so the flag is set below and the no-data
                // placeholder is returned.
                IsDisplayingDialog = true;
                DialogViewModel.ShowDialog(
                    new StringsIds("ROSExceptionAlertTitleNoNetwork"),
                    new StringsIds("ROSExceptionAlertMessageNoNetwork"),
                    float.NaN,
                    DialogPlacement.NotSet,
                    null,
                    false,
                    CreateDefaultDialogCompletionHandler(),
                    androidDismiss: true,
                    orientation: GNOrientation.Horizontal,
                    uitestid: UITestIDs.DialogBoxNetworkIssue);
            }
            catch (ROSUnavailableException)
            {
                // Thrown by CreateItemsAsync when the service reports unavailable. It returns the
                // cloud-unavailable elements directly, with no dialog and no no-data placeholder.
                CreateItemsFailed = true;

                return RosStylingHelper.CreateCloudUnavailableElements().ToArray();
            }
            catch (Exception ex)
            {
                IsDisplayingDialog = true;
                DialogViewModel.ShowDialog(
                    new StringsIds("CloudManagerExceptionTitleGetListItems"),
                    new StringsIds("ROSExceptionAlertMessageRetrieveData"),
                    float.NaN,
                    DialogPlacement.NotSet,
                    null,
                    false,
                    CreateDefaultDialogCompletionHandler(),
                    androidDismiss: true,
                    orientation: GNOrientation.Horizontal,
                    uitestid: UITestIDs.DialogBoxNetworkIssue);

                // This local logger hides the static field; errors go through the LogManager
                // singleton.
                var logger = await Singleton.Get<LogManager>();
                logger.LogError(ex, MessageLevel.Error, LogSource.App, "Failed to get the list of RSRs from the cloud");
            }

            // Reached only after the dialog branches, since a successful CreateItemsAsync always
            // returns an array.
            if (items == null)
            {
                CreateItemsFailed = true;
            }

            return items ?? GetNoDataElements();
        }

        private async Task<PageElementViewModel[]> CreateItemsAsync(CancellationToken cancelToken)
        {
            logger.Trace("CreateItemsAsync entered");

            // The comparison with false means that a missing hearing system (null) does not stop
            // loading. Only a present system that reports not fully connected does. The
            // placeholder returned here is not null, so CreateItemsFailed stays false.
            if ((await Singleton.Get<IHearingModel>()).CurrentHearingSystem?.HearingSystemFullyConnected() == false)
            {
                logger.Trace("CreateItemsAsync had no connected HIs");
                IsDisplayingDialog = true;
                DialogViewModel.ShowDialog(
                    new StringsIds("ROSUpdatesAndRequestsAlertTitleNoConnectedHIs"),
                    new StringsIds("ROSUpdatesAndRequestsAlertMessageNoConnectedHIs"),
                    float.NaN,
                    DialogPlacement.NotSet,
                    null,
                    false,
                    CreateDefaultDialogCompletionHandler(),
                    androidDismiss: true,
                    orientation: GNOrientation.Horizontal,
                    uitestid: UITestIDs.DialogBoxHiNotConnected);

                return GetNoDataElements();
            }

            logger.Trace("CreateItemsAsync will get RFT and RSR data");

            // Demo mode makes no cloud calls and builds the list straight from the caches.
            if (IsInDemoMode)
            {
                return GetSortedItems(ActiveItemFilter);
            }

            // The finally block resets this flag even when an exception or cancellation ends the
            // method.
            IsUsingNetwork = true;

            try
            {
                var cm = await Singleton.Get<ICloudManager>();

                if (!await cm.Register.IsRemoteOptimizationServiceAvailableAsync())
                {
                    throw new ROSUnavailableException();
                }

                var rftData = await cm.RFT.GetRFTDataItemsAsync();

                logger.Trace("CreateItemsAsync rftData from cloud " + rftData.Count);

                cancelToken.ThrowIfCancellationRequested();

                // delete RFT that has been removed in the cloud
                foreach (var rft in RftCache.Items.Where(x => x.RFTStatus == RFTStatus.Made).ToArray())
                {
                    if (!rftData.Any(x => x.RFTID == rft.RFXInfo.RFTID))
                    {
                        logger.Trace("Removing RFT with id {0}, it has been removed in the cloud", rft.RFXInfo.RFTID);
                        RftCache.Items.Remove(rft);
                    }
                }

                // The cloud items are wrapped as view models, passed to RftCache.Update and then
                // saved.
                RftCache.Update(rftData.Select(x => new HIUpdateItemViewModel(x)));
                RftCache.Save();

                cancelToken.ThrowIfCancellationRequested();

                await ROSCacheHelper.SynchronizeRsrCount();

                // The list is built before the notification count is updated and CountsChanged is
                // raised.
                var result = GetSortedItems(ActiveItemFilter);

                ROSCacheHelper.UpdateNotificationsCount();
                CountsChanged.Raise(this);

                return result;
            }
            finally
            {
                IsUsingNetwork = false;
            }
        }

        private PageElementViewModel[] GetNoDataElements()
        {
            // AddNoDataElement looks up the connection state itself, because no flag is passed
            // here.
            List<PageElementViewModel> items = new List<PageElementViewModel>();
            AddNoDataElement(ActiveItemFilter, items);
            return items.ToArray();
        }

        private PageElementViewModel[] GetSortedItems(ItemFilter filter)
        {
            List<PageElementViewModel> items = new List<PageElementViewModel>();

            // RFT items come before RSR items. When both add nothing, the placeholder is the only
            // element. Otherwise the RsrFlowManager entry for an empty-list request is cleared.
            AddRftItems(filter, items);
            AddRsrItems(filter, items);

            if (items.Count < 1)
            {
                AddNoDataElement(filter, items);
            }
            else
            {
                RsrFlowManager.RsrRequestFromEmptyRootViewModel = null;
            }

            return items.ToArray();
        }

        private void AddNoDataElement(ItemFilter filter, List<PageElementViewModel> result, bool? areHisConnected = null)
        {
            // Both callers here omit the flag, so the hearing model is fetched by blocking on
            // Wait. A missing hearing system counts as not connected.
            if (areHisConnected == null)
            {
                var hmTask = Singleton.Get<IHearingModel>();
                hmTask.Wait();
                areHisConnected = hmTask.Result.CurrentHearingSystem?.HearingSystemFullyConnected() ?? false;
            }

            // The placeholder type follows the filter, either closed or open.
            var noDataElementType = filter.IsClosed ? NoUpdatesType.NoClosedUpdatesAndRequests : NoUpdatesType.NoOpenUpdatesAndRequests;
            result.Add(new NoUpdatesOrRequestsPageElementViewModel(this, noDataElementType, (bool)areHisConnected));
        }

        private void AddRftItems(ItemFilter filter, List<PageElementViewModel> result)
        {
            // Each cached RFT whose closed state matches the filter is added with its RFX info and
            // its new flag.
            var items = RftCache.ActiveItems.Where(x => x.IsClosed == filter.IsClosed);

            foreach (var item in items)
            {
                RosStylingHelper.AddHeader(result, new StringsIds("RemoteOptimizationRFXCaptionSettings"));
                result.Add(new UpdateAndRequestPageElementViewModel(item.RFXInfo, item.IsNew));
            }
        }

        private void AddRsrItems(ItemFilter filter, List<PageElementViewModel> result)
        {
            // RSR rows are collected apart from the result so that the requests header is written
            // only when at least one row exists.
            List<PageElementViewModel> rsrItems = new List<PageElementViewModel>();

            // Cached RSRs matching the filter are ordered newest ReceivedDate first.
            var rsrs = RsrCache.ActiveItems
                                   .Where(x => x.IsClosed == filter.IsClosed)
                                   .OrderByDescending(x => x.RsrData.ReceivedDate)
                                   .ToList();

            foreach (var item in rsrs)
            {
                // Closed RSRs always pass this check. Open ones are skipped when
                // RftCache.HasRftForRsr reports an RFT for them.
                if (item.IsClosed || !RftCache.HasRftForRsr(item))
                {
                    if (IsInDemoMode)
                    {
                        var viewModel = new UpdateAndRequestPageElementViewModel(item);

                        rsrItems.Add(viewModel);
                    }
                    else
                    {
                        // Outside demo mode, RSRs with an empty BTAddress or HiId are left out of
                        // the list.
                        if (string.IsNullOrEmpty(item.RsrData.BTAddress) || string.IsNullOrEmpty(item.RsrData.HiId))
                        {
                            continue;
                        }

                        var viewModel = new UpdateAndRequestPageElementViewModel(item);
                        rsrItems.Add(viewModel);
                    }

                    if (!filter.IsClosed)
                    {
                        logger.Trace("Added open RSR – {0}, {1}", item.RsrData.Id, item.RsrData.Description);
                    }
                }
            }

            // On every call, including each GetBadgeCount call, request-cache entries in any state
            // other than Failed are removed, and the cache is saved only if something was removed.
            var itemsToRemove = RsrRequestCache.Items.Where(x => x.FlowState != RsrFlowState.Failed).ToArray();
            if (itemsToRemove.Length > 0)
            {
                foreach (var item in itemsToRemove)
                {
                    RsrRequestCache.Items.Remove(item);
                }

                RsrRequestCache.Save();
            }

            // Remaining active request entries are kept only if their flow state is in the
            // filter's RsrStates.
            var rsrRequests = RsrRequestCache.ActiveItems.Where(x => filter.RsrStates.Contains(x.FlowState));

            foreach (var item in rsrRequests)
            {
                var viewModel = new UpdateAndRequestPageElementViewModel(item);
                rsrItems.Add(viewModel);

                if (!filter.IsClosed)
                {
                    logger.Trace("Added open RSR Request – {0}, {1}", item.Id, item.Title);
                }
            }

            if (rsrItems.Count > 0)
            {
                RosStylingHelper.AddHeader(result, new StringsIds("RemoteOptimizationRFXCaptionRequests"));
                result.AddRange(rsrItems);
            }
        }

        public void UpdateItems(bool updateCount = true, bool updateRestoreButton = true)
        {
            // The guards are: a failed CreateItems, the loading placeholder still showing, or a
            // present but not fully connected hearing system. The hearing model is read by
            // blocking on Result.
            if (CreateItemsFailed)
            {
                return;
            }

            if (Elements != null && Elements.FirstOrDefault() is LoadingViewModel)
            {
                return;
            }

            if (Singleton.Get<IHearingModel>().Result.CurrentHearingSystem?.HearingSystemFullyConnected() == false)
            {
                logger.Trace("UpdateItems had no connected HIs");
                return;
            }

            // The loading placeholder is shown and then replaced by Reload in the same synchronous
            // call.
            ShowLoadingElements();
            if (updateRestoreButton)
            {
                UpdateRestoreButton();
            }

            Reload(GetSortedItems(ActiveItemFilter));

            if (updateCount)
            {
                ROSCacheHelper.UpdateNotificationsCount();
                CountsChanged.Raise(this);
            }
        }

        public override async Task LoadDataAsync()
        {
            // isLoadingData comes from the base class; a load already in progress makes this call
            // a no-op.
            if (isLoadingData)
            {
                return;
            }

            ShowLoadingElements();
            await base.LoadDataAsync();
        }

        public int GetBadgeCount(ItemFilter filter)
        {
            // The list is rebuilt for the given filter, so GetSortedItems' cache pruning also
            // happens here. Headers and placeholders are not counted. For example, two item cards
            // with one showing a badge give 1.
            return GetSortedItems(filter).Count(x => x is UpdateAndRequestPageElementViewModel && (x as UpdateAndRequestPageElementViewModel).ShowBadge);
        }

        public void HandleRftInstallationCompleted()
        {
            // After an RFT installation completes, the page closes itself.
            Close(this);
        }

        private async void UpdateRestoreButton()
        {
            // In demo mode, any non-bimodal system gets the button once. The restoreBtn null check
            // keeps repeat calls from adding a second button.
            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();

            if (IsInDemoMode)
            {
                if (restoreBtn == null && connectionManager != null && !connectionManager.HearingSystemDescriptor.IsBimodal)
                {
                    restoreBtn = CreateDynamicStartButton(() => typeof(ROS.InstallRfx.RollbackViewModel), Alignment.Center, new StringsIds("ROSGeneralRestoreActionButtonTitle"));
                    Footer.AddButton(restoreBtn);
                }
                return;
            }

            // Registered instruments are checked in turn. The first whose cached rollback info has
            // a LastFittedId equal to the cloud value and no applied package keeps the button and
            // returns. For example, cached 7 against cloud 7 with AppliedPackage None qualifies.
            // In that matching case, a bimodal system or a null connection manager returns without
            // adding a button and without removing an existing one.
            foreach (Cloud.HearingInstrumentInfo hiInfo in CloudManager.CurrentRegistrationInfo?.HearingInstrumentInfos ?? Enumerable.Empty<Cloud.HearingInstrumentInfo>())
            {
                RftRollBackInfo details = RftCache[hiInfo.HIIDAsString];
                if (details != null)
                {
                    if (details.LastFittedId.HasValue)
                    {
                        if (details.LastFittedId.Value == hiInfo.LastFittedId && details.AppliedPackage == RftRollBackAppliedPackage.None)
                        {
                            if (restoreBtn == null && connectionManager != null && !connectionManager.HearingSystemDescriptor.IsBimodal)
                            {
                                restoreBtn = CreateDynamicStartButton(() => typeof(ROS.InstallRfx.RollbackViewModel), Alignment.Center, new StringsIds("ROSGeneralRestoreActionButtonTitle"));
                                Footer.AddButton(restoreBtn);
                            }
                            return;
                        }
                    }
                }
            }
            // Reached when no instrument qualifies, so any existing button is removed and the
            // field is cleared, allowing a later call to add it again.
            if (restoreBtn != null)
            {
                Footer.ButtonList.Remove(restoreBtn);
                restoreBtn = null;
            }
        }

        private void ShowLoadingElements()
        {
            // This single loading element is the marker UpdateItems checks before rebuilding.
            Elements.Reload(new LoadingViewModel[]
            {
                new LoadingViewModel
                {
                    Message = new StringsIds("RemoteOptimizationRFXDetailsLoadingMessage")
                }
            });
        }

        private void ShrinkDeleteButtons()
        {
            // Every card whose delete button is expanded is collapsed, and cards in any other
            // state are left as they are. The Where filter makes the typed foreach cast valid.
            if (PageElements == null)
            {
                return;
            }
            //Get Updates Collection
            foreach (UpdateAndRequestPageElementViewModel child in PageElements.Where(x => x is UpdateAndRequestPageElementViewModel))
            {
                if (child.CardDeleteState == UpdateAndRequestCardDeleteState.Expanded)
                {
                    child.CardDeleteState = UpdateAndRequestCardDeleteState.Shrinked;
                }
            }
        }

        /// <summary>
        /// Created in the constructor, where it is bound to ShrinkDeleteButtons.
        /// </summary>
        public IMvxCommand ShrinkDeletButtonsCommand { get; set; }

    }
}
