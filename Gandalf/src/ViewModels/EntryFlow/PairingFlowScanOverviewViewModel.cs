/*
 * Runs the pairing scan step of the entry flow. It waits for a powered-on radio while the app is
 * active, searches for hearing instruments and lets the user pick a pair through dialogs. It then
 * bonds that pair, caches its left and right identifiers and raises Next on the state machine. The
 * event subscriptions and scan calls use the scan manager that Init fetches asynchronously. A
 * CancellationTokenSource shared between StartScanning and StopScanning aborts a running search.
 * Changes in app visibility either re-run initialisation or stop the scan.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.ConnectionProgress;
using Gandalf.Managers.BondManager;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.EntryFlow.Elements;
using MvvmCross.Platform;
using Model.Managers.Scanning;
using Model.Managers.Scanning.Configuration;
using Persistence;
using BLE;
using Model;
using Model.Extensions;
using Model.Managers;


namespace Gandalf.ViewModels.EntryFlow
{
    public class PairingFlowScanOverviewViewModel : EntryFlowViewModel
    {
        #region Private Fields

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<PairingFlowScanOverviewViewModel>();

        /// <summary>
        /// Not readonly because it is fetched in Init instead of being injected through the
        /// constructor.
        /// </summary>
        private IBleScanManager _bleScanningManager;
        private readonly IBondingManager _bondingManager;
        private readonly IAppStateManager _appStateManager;

        private bool _isScanning;
        private bool _hasBondedDevice;

        /// <summary>
        /// Created anew by each StartScanning call; StopScanning cancels it if it is not yet
        /// cancelled and then disposes it.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// Public and static, so it outlives this view model. It is reset to false at the start of
        /// each scan and set to true only when a found pair is rejected as P4P5 instruments the app
        /// does not support.
        /// </summary>
        public static bool WasDiscardedForP4P5 = false;

        private bool _isAppVisible;
        /// <summary>
        /// The setter returns early when the value is unchanged, so repeated notifications don't
        /// restart or stop the scan twice. Becoming visible runs Refresh, and becoming hidden stops
        /// scanning.
        /// </summary>
        private bool AppIsVisible
        {
            get { return _isAppVisible; }
            set
            {
                if (value == _isAppVisible)
                    return;

                SetProperty(ref _isAppVisible, value);

                if (value)
                {
                    Refresh();
                }
                else
                {
                    StopScanning();
                }
            }
        }
        #endregion

        #region Constructors

        public PairingFlowScanOverviewViewModel(IBondingManager bondingManager, IAppStateManager appStateManager)
        {
            _bondingManager = bondingManager;
            _appStateManager = appStateManager;

            // Seeded from the focus state, while later updates come from the IsAppActive flag in
            // app state change events.
            this._isAppVisible = this._appStateManager.IsAppFocused;
        }

        /// <summary>
        /// Declared async void, so callers can't await it. The scan manager is set only once the
        /// awaited Singleton lookup finishes.
        /// </summary>
        public async void Init()
        {
            KeepCancelButtonVisible = true;
            ConfigureCancelButton(true);
            _bleScanningManager = await Singleton.Get<IBleScanManager>();

            // A fresh default configuration is passed to Initialize before any search is started.
            var scanningConfiguration = new ScanManagerConfiguration();
            _bleScanningManager.Initialize(scanningConfiguration);

            DescriptionLabelModel = new LabelViewModel
            {
                Text = new StringsIds("GCConnecting1Header"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered,
            };
        }
        #endregion

        #region Overrides of FlowViewModel

        protected override void OnInit()
        {
            // Clears descriptor and discovery state, then feeds the current radio state to the
            // state-change handler as if it had just changed. A radio that is already on can
            // therefore start a scan without waiting for a new event.
            ConnectionManager.Reset(descriptorState: true, discoverState: true);
            BleManager_OnStateChanged(BleManager.State);
        }

        public override void Close()
        {
            base.Close();
            // Runs after the base close, so a pending search is cancelled when the screen is left.
            StopScanning();
        }

        /// <summary>
        /// Expression-bodied, so a new label object is built on each read.
        /// </summary>
        public LabelViewModel TitleLabelModel =>
            new LabelViewModel
            {
                Text = new StringsIds("GCConnecting0Header").ToUpper(),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered
            };

        public IconViewModel HiCloseToMobileImage =>
            new IconViewModel
            {
                IconName = "place_near_mobile", 
                NormalColor = GNColor.Empty
            };

        public bool IsScanning
        {
            get { return _isScanning; }
            private set { SetProperty(ref _isScanning, value); }
        }

        public bool HasBondedDevice
        {
            get { return _hasBondedDevice; }
            private set { SetProperty(ref _hasBondedDevice, value); }
        }

        protected override void SetupHeaderAndFooter()
        {
            HeaderTitle = new StringsIds("GCTitle");
            WizardStatus.CurrentStep = 0;
        }

        protected override void AttachEventHandlers()
        {
            base.AttachEventHandlers();
            // Needs the scan manager set by Init. Each subscription here is removed again in
            // DetachEventHandlers.
            _bleScanningManager.ScanStatusChanged += bleScanningManager_ScanStatusChanged;
            _bleScanningManager.SearchingChanged += bleScanningManager_SearchingChanged;

            _appStateManager.AppStateChanged += AppStateManagerOnAppStateChanged;
        }

        private void AppStateManagerOnAppStateChanged(object sender, AppStateChangedEventArgs appState)
        {
            // Only changes of the active flag are acted on; other app state changes are ignored.
            if (appState.IsAppActiveChanged)
                AppIsVisible = appState.New.IsAppActive;
        }

        protected override void DetachEventHandlers()
        {
            base.DetachEventHandlers();
            _bleScanningManager.ScanStatusChanged -= bleScanningManager_ScanStatusChanged;
            _bleScanningManager.SearchingChanged -= bleScanningManager_SearchingChanged;

            _appStateManager.AppStateChanged -= AppStateManagerOnAppStateChanged;
        }

        private void bleScanningManager_SearchingChanged(object sender, bool isSearching)
        {
            // OnBleManagerStateChanged reads IsScanning to avoid starting a second search while
            // one is running.
            IsScanning = isSearching;
        }

        private void bleScanningManager_ScanStatusChanged(object sender, ScanningEvent scanningEvent)
        {
            // NoDeviceFound clears the status text with an empty string id; any other scan event
            // shows the reboot video guide button instead.
            if (scanningEvent == ScanningEvent.NoDeviceFound)
                UpdateStatusText(new StringsIds());
            else
                SetRebootVideoGuideButtonVisible();
        }

        /// <summary>
        /// A powered-on radio while the app is active starts a search, unless one is already
        /// running or instruments are already paired at OS level; the flow moves on only when paired.
        /// Turning the radio off or revoking permission stops a running search.
        /// </summary>
        protected override void OnBleManagerStateChanged(BLEState state)
        {
            // If the app is active, and state has changed to powered on...
            if (state == BLEState.PoweredOn && _appStateManager.IsAppActive)
            {
                // and not already scanning or already paired at OS level...
                if (!IsScanning && !ConnectionManager.AnyHearingInstrumentsPairedAtOSLevel())
                    StartScanning(); // ...we can begin search.
                else if (ConnectionManager.AnyHearingInstrumentsPairedAtOSLevel()) // else, if paired, go to next state.
                    StateMachine.OnEvent(EntryFlowEventEnum.Next, this);
            }
            else if (state.IsOffOrUnauthorized() && IsScanning)
                StopScanning();
        }

        #endregion

        #region Overrides of EntryFlowViewModel
        public override void Refresh()
        {
            // Hides retry before re-running OnInit, which may start a new scan. StartScanning
            // shows the button again when no pair is chosen or bonding fails.
            ConfigureRetryButton(false);
            OnInit();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Declared async void, so every exception is handled in the catch blocks here. The finally
        /// block stops the scan manager's search whichever way the attempt ends.
        /// </summary>
        private async void StartScanning()
        {
            // StopScanning cancels this token to abort a search that is still waiting in
            // SearchForDevices.
            _tokenSource = new CancellationTokenSource();
            var scanningCancellationToken = _tokenSource.Token;
            try
            {
                WasDiscardedForP4P5 = false;
                HasBondedDevice = false;
                // Existing connections are dropped before the new search begins.
                await ConnectionManager.DisconnectAsync();
                // The search results feed the dialog manager, which asks the user to choose a
                // pair. A null result means no pair was chosen.
                var dialogManager = new EntryFlowDialogManager(await _bleScanningManager.SearchForDevices(scanningCancellationToken), this);
                BleScanPair selectedScanPair = await dialogManager.DisplayPairingDialogs();

                if (selectedScanPair != null)
                {
                    // Throwing here routes to the catch that sets WasDiscardedForP4P5 and raises
                    // Fail, skipping the bond.
                    if (selectedScanPair.IsP4P5Instruments && !HearingInstrumentCheckerJSON.AppSupportsP4P5)
                    {
                        throw new BleScanFoundP4P5Exception();
                    }

                    // Bonds first, then caches the pair, then advances. A BondingFailedException
                    // skips the cache and the Next event and shows the retry button.
                    await _bondingManager.CreateBond(selectedScanPair);
                    SaveSelectedHiDevice(selectedScanPair);
                    StateMachine.OnEvent(EntryFlowEventEnum.Next, this);
                }
                else
                {
                    logger.Debug("No device selected for bond, scanning should be retried.");
                    SetRebootVideoGuideButtonVisible();
                    ConfigureRetryButton(show: true);
                }
            }
            catch (BleScanFoundP4P5Exception)
            {
                WasDiscardedForP4P5 = true;
                StateMachine.OnEvent(EntryFlowEventEnum.Fail, this);
            }
            catch (OperationCanceledException)
            {
                // A cancel from StopScanning is only logged; the retry button stays as it was.
                logger.Debug("Scanning was cancelled by token");
            }
            catch (BondingFailedException)
            {
                logger.Debug("Bonding failed");
                ConfigureRetryButton(show: true);
            }
            catch (Exception e)
            {
                // Any other exception is only logged, and the retry button is not shown for it.
                logger.Debug("Scanning exception: " + e.StackTrace);
            }
            finally
            {
                _bleScanningManager.StopScanning();
            }
        }

        protected override ToolbarButtonViewModel CreateRetryButton(Alignment alignment, Func<bool> canExecute = null)
        {
            // The retry button sends the Retry event and uses the search label string.
            return CreateButton(EntryFlowEventEnum.Retry, new StringsIds("DroidPairButtonSearch"), alignment, false, canExecute: canExecute);
        }

        private void StopScanning()
        {
            _bleScanningManager.StopScanning();
            // Cancels only when not already cancelled, then disposes. The null-conditional calls
            // cover a stop before any scan has created a token source, such as an early visibility
            // change or Close.
            if (_tokenSource?.IsCancellationRequested==false)
                _tokenSource?.Cancel();
            _tokenSource?.Dispose();
        }

        private void SaveSelectedHiDevice(BleScanPair selectedHiDevice)
        {
            var pairingBleCache = Mvx.Resolve<BlePairingCache>();
            // Cache contents are replaced, not merged, so entries from an earlier pairing are
            // removed first.
            pairingBleCache.Items.Clear();
            foreach (var item in CreateBlePairingCacheItemList(selectedHiDevice))
                pairingBleCache.Items.Add(item);
        }

        private IEnumerable<BlePairingCacheItem> CreateBlePairingCacheItemList(BleScanPair selectedDevice)
        {
            var list = new List<BlePairingCacheItem>();
            // A side is added only when it is present and its Uuid is not Guid.Empty, so the list
            // holds zero, one or two items. For example, a pair with only a right instrument
            // yields one Right entry.
            if (selectedDevice.LeftHearingInstrument != null && selectedDevice.LeftHearingInstrument.Uuid != Guid.Empty)
                list.Add(CreateBlePairingCacheItem(selectedDevice.LeftHearingInstrument));
            if (selectedDevice.RightHearingInstrument != null && selectedDevice.RightHearingInstrument.Uuid != Guid.Empty)
                list.Add(CreateBlePairingCacheItem(selectedDevice.RightHearingInstrument));
            return list;
        }

        private BlePairingCacheItem CreateBlePairingCacheItem(BleScanHiItem device)
        {
            return new BlePairingCacheItem
            {
                DeviceUuid = device.Uuid,
                Side = device.Side == HearingInstrumentSide.Left ? ConnectionSide.Left : ConnectionSide.Right
            };
        }
        #endregion
    }
}
