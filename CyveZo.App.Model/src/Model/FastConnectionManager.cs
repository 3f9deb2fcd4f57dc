/*
 * Discovers and connects a left and/or right hearing instrument over BLE, and reports discovery
 * state, progress and trusted-bond phase through events. Initialize must be awaited first, because
 * it fills the collaborator fields that every other member uses. StartPoll reconnects to
 * instruments whose UUIDs an earlier run stored as locked in. TriggerDiscovery finds a new system
 * from seed UUIDs or from devices the OS returns. Both go through ConnectToDevice and
 * HandlePlatformState, which reuse or create a trusted bond and then bind each platform to the
 * live instrument of its side in AttachPlatformToSystem. One shared _cancelPollSource ties each
 * poll or discovery run together, and Reset and EndPoll tear down the device, platform and binding
 * lists these paths fill.
 */
namespace Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.ExceptionServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Common;
    using Common.Logging;
    using BLE;
    using BLE.HI;
    using BLE.HI.GN;
    using Extensions;
    using MobileDevice;
    using Nito.AsyncEx;
    using Persistence;
    using CyveZo.App.Persistence;
    using CyveZo.App.Tracing;
    using CyveZo.XPlatform.BleIdentifier;
    using CyveZo.XPlatform.HardwareExtensions;
    using AsyncLock = Common.AsyncLock;
    using Brand = CyveZo.XPlatform.BleIdentifier.Brand;

    /// <summary>
    /// Provides means to discover and establish connections with hearing instruments for a pairing provider.
    /// </summary>
    internal class FastConnectionManager : IConnectionManager
    {
        private const int ModelVersion = 2;
        private static readonly Common.Logging.ILogger logger = LogProvider.LogManager.GetLogger<FastConnectionManager>();
        /// <summary>
        /// Descriptor of the discovered system: configuration, supported and discovered status, and
        /// trusted-bond needs. Discovery fills it, and Reset(true, …) puts its configuration and
        /// bond fields back to their defaults.
        /// </summary>
        public HearingSystemDescriptor HearingSystemDescriptor { get; } = new HearingSystemDescriptor();
        /// <summary>
        /// Service UUIDs used to recognise instruments when retrieving devices and when asking the
        /// platform manager for a platform.
        /// </summary>
        private readonly List<Guid> _serviceUuiDs;
        internal FastConnectionManager() : this(HearingInstrumentCheckerJSON.Services)
        {
        }

        /// <summary>
        /// ToList throws on a null sequence. An empty sequence falls back to GNService alone, so
        /// after construction the filter list is never empty.
        /// </summary>
        public FastConnectionManager(IEnumerable<Guid> serviceUUIDs)
        {
            _serviceUuiDs = serviceUUIDs.ToList();
            if (!_serviceUuiDs.Any())
            {
                _serviceUuiDs.Add(GNConstants.GNService);
            }
        }
        /// <summary>
        /// Platforms obtained by ConnectToDevice in the current run. HandlePlatformState inspects
        /// their states together to decide whether all sides are Ready or waiting for boot. Reset
        /// clears this list.
        /// </summary>
        private readonly List<IHIPlatform> _hiPlatformsToBeAttached = new List<IHIPlatform>();
        /// <summary>
        /// Platform-to-instrument bindings created in AttachPlatformToSystem. Their instruments'
        /// ConnectingProgress feeds discovery progress, and bonding, enabling and disabling all
        /// operate on this list.
        /// </summary>
        private readonly List<IHIPlatformBinding> _hiPlatformBindings = new List<IHIPlatformBinding>();
        /// <summary>
        /// Devices picked up by the current poll, stored-UUID fill or seeded discovery. Their count
        /// is compared with _devicesToFind.
        /// </summary>
        private readonly List<IBLEDevice> _foundDevices = new List<IBLEDevice>();
        /// <summary>
        /// Every device ConnectToDevice was called for, added before connecting so that Reset and
        /// CleanUpCurrentConnectionState can also disconnect devices still in the middle of
        /// connecting. A non-empty list makes StartPoll skip unless a side is still Paired.
        /// </summary>
        private readonly List<IBLEDevice> _connectedDevices = new List<IBLEDevice>();
        private readonly Stack<IBLEDevice> _devicesToConnect = new Stack<IBLEDevice>();
        private HearingModel _hearingModel;
        private HearingSystem _hearingSystemLive;
        private IBLEManager _bleManager;
        private IPairingProvider _pairingProvider;
        private IHIPlatformDeviceManager _platformDeviceManager;
        private DeviceStorage _deviceStorage;
        private IPersistenceManager _persistenceManager;
        private IConnectionManagerConfiguration _configurationManager;
        private IMobileDeviceCapabilities _mobileDeviceCapabilities;
        /// <summary>
        /// Last seen demo mode, so that HearingModel_HearingSystemChanged reacts only to
        /// transitions.
        /// </summary>
        private bool _lastDemoState;
        private bool _enabled = true;
        private bool _connectionManagerIsSuspended;
        private bool _discoverySuspended;
        /// <summary>
        /// _discoverLock serialises StartPoll and TriggerDiscovery runs. _resetLock serialises
        /// ForgetSystem calls. _bondLock keeps BondIfRequired runs from overlapping.
        /// </summary>
        private readonly Nito.AsyncEx.AsyncLock _discoverLock = new Nito.AsyncEx.AsyncLock();
        private readonly AsyncLock _resetLock = new AsyncLock();
        private readonly AsyncLock _bondLock = new AsyncLock();
        private double _discoverProgress;
        private ConnectionManagerTrustedBondPhase _trustedBondPhase;
        /// <summary>
        /// Platform per device. A later ConnectToDevice for the same device reuses it instead of
        /// asking the platform manager again, and Reset unhooks event handlers from every entry.
        /// </summary>
        private readonly Dictionary<IBLEDevice, IHIPlatform> _cachedPlatforms = new Dictionary<IBLEDevice, IHIPlatform>();
        /// <summary>
        /// Token source of the current poll or discovery run. It is replaced before the old one is
        /// cancelled, so a new run never shares a token with the run it stops. Null means no run is
        /// active, and Platform_OnConnectionStateChanged then ignores events.
        /// </summary>
        private CancellationTokenSource _cancelPollSource;
        /// <summary>
        /// Number of instruments the current run expects. It divides connection progress and ends
        /// the polling loops. It is set from the locked-in count, the pairing configuration or the
        /// seed count.
        /// </summary>
        private int _devicesToFind;
        /// <summary>
        /// True while TriggerDiscovery runs. It makes ConnectToDevice use the bounded connect, and
        /// makes TriggerDiscoveryAttempt cancel and reset before starting again.
        /// </summary>
        private bool _inDiscovery;
        /// <summary>
        /// Set at the start of each TriggerDiscovery and cleared by BondIfRequired, so OS bonding
        /// runs once, when the run first reaches Idle with a complete system.
        /// </summary>
        private bool _entryFlowBondingRequired;
        /// <summary>
        /// Seed UUIDs of the last seeded discovery, passed again by StartPoll when it has to
        /// rediscover. An unseeded discovery clears them.
        /// </summary>
        private Guid? _seedDeviceLeft;
        private Guid? _seedDeviceRight;
        private ITracer _tracer;


        /// <summary>
        /// Resolves collaborators from Singleton and hooks the pairing, hearing-system and BLE
        /// state events. The hearing model and live system are cast with as, so other
        /// implementations leave those fields null.
        /// </summary>
        internal async Task Initialize()
        {
            _deviceStorage = DeviceStorage.GetInstance();
            _pairingProvider = await Singleton.Get<IPairingProvider>();
            _configurationManager = await Singleton.Get<IConnectionManagerConfiguration>();
            _persistenceManager = await Singleton.Get<IPersistenceManager>();
            var hearingModel = await Singleton.Get<IHearingModel>();
            _hearingModel = hearingModel as HearingModel;
            _hearingSystemLive = _hearingModel.LiveHearingSystem as HearingSystem;
            _bleManager = await Singleton.Get<IBLEManager>();
            _platformDeviceManager = await Singleton.Get<IHIPlatformDeviceManager>();
            _mobileDeviceCapabilities = await Singleton.Get<IMobileDeviceCapabilities>();
            _tracer = await Singleton.Get<ITracer>();
            _pairingProvider.OnPairingChanged += PairingProvider_OnPairingChanged;
            _hearingModel.HearingSystemChanged += HearingModel_HearingSystemChanged;

            // Main upgrade model from version 1 -> 2
            if (_persistenceManager.ModelVersion() != 2)
            {
                _persistenceManager.ModelVersion(2);

                // Migrate Single to Both Entry
                if (_pairingProvider.Configuration == PairingConfiguration.None && _persistenceManager.AnyLockedInInstruments())
                {
                    _persistenceManager.UsesLockedInInstrument(true);
                }
            }

            _bleManager.OnStateChanged += BleManager_OnStateChanged;
            _lastDemoState = _hearingModel.DemoMode;

            // Fix Paired apps
            if (_hearingSystemLive.HILeft.State == HearingInstrumentState.Paired ||
                _hearingSystemLive.HIRight.State == HearingInstrumentState.Paired)
            {
                _bleManager.Initialize();
            }
        }
        #region Discover and connect

        /// <summary>
        /// Tears down every connection of the current run. descriptorState also resets the
        /// descriptor and bimodal lock-in and is passed to binding detach. discoverState returns
        /// the discover state to Undecided and progress to 0. The lists are copied before they are
        /// cleared, and each teardown step has its own try so one failure does not stop the rest.
        /// </summary>
        public async Task Reset(bool descriptorState, bool discoverState)
        {
            logger.Trace("Reset {0}, {1}", descriptorState, discoverState);
            var connectedDevices = _connectedDevices.ToArray();
            var hiPlatformBindings = _hiPlatformBindings.ToArray();
            var cachedPlatforms = _cachedPlatforms.ToArray();

            // The setter raises TrustedBondPhaseChanged only if the phase was not already None.
            TrustedBondPhase = ConnectionManagerTrustedBondPhase.None;
            _hiPlatformsToBeAttached.Clear();
            _hiPlatformBindings.Clear();
            _cachedPlatforms.Clear();
            var tasks = new List<Task>();
            foreach (var connectedDevice in connectedDevices)
            {
                try
                {
                    // Disconnect tasks are collected rather than awaited, so all devices start
                    // disconnecting at once. A synchronous throw from Disconnect is logged here,
                    // and faults of the returned tasks surface from Task.WhenAll at the end.
                    tasks.Add(connectedDevice.Disconnect());
                }
                catch (Exception e)
                {
                    logger.Debug("Caught exception while adding tasks {0}", e);
                }
            }
            foreach (var hiPlatformBinding in hiPlatformBindings)
            {
                try
                {
                    hiPlatformBinding.DetachHearingInstrumentFromHIPlatform(descriptorState);
                }
                catch (Exception e)
                {
                    logger.Debug("Caught exception while DetachHearingInstrumentFromHIPlatform {0}", e);
                }
                // This unsubscribe sits outside the try, so the progress handler is removed even
                // when detaching throws.
                hiPlatformBinding.HearingInstrument.ConnectionProgressChanged -=
                    HearingInstrument_ConnectionProgressChanged;
            }
            foreach (var pair in cachedPlatforms)
            {
                try
                {
                    // Handlers are removed before disconnecting, so disconnect events from this
                    // platform no longer reach HandlePlatformState or the bond-loss check.
                    pair.Value.OnConnectionStateChanged -= Platform_OnConnectionStateChanged;
                    pair.Value.OnLostTrustedConnection -= Platform_OnLostTrustedConnection;
                    pair.Value.Device.OnDeviceBondStateChanged -= Device_OnDeviceBondStateChanged;
                    _platformDeviceManager.Disconnect(pair.Value);
                }
                catch (Exception e)
                {
                    logger.Debug("Caught exception while DetachHearingInstrumentFromHIPlatform {0}", e);
                }
            }
            if (descriptorState)
            {
                HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.None;
                HearingSystemDescriptor.TrustedBondMethod = HIPlatformTrustedBondMethod.None;
                HearingSystemDescriptor.TrustedBondRequired = false;
                _persistenceManager.BimodalLockedIn(BimodalSide.None);
                _persistenceManager.FlushUserSettings();
            }
            if (discoverState)
            {
                await SetDiscoverStates(ConnectionManagerDiscoverState.Undecided, ConnectionManagerDiscoverIdleStatus.NotIdle);
                DiscoverProgress = 0;
            }
            // Awaited last, so a fault in any disconnect is rethrown only after all other state
            // has been reset.
            await Task.WhenAll(tasks);
            logger.Trace("Reset Done");
        }

        /// <summary>
        /// Acts only when DemoMode flips. Entering demo mode ends polling and disconnects devices,
        /// and leaving it starts polling again. Any other hearing-system change is ignored.
        /// </summary>
        private void HearingModel_HearingSystemChanged(object sender, HearingSystemChangedEventArgs e)
        {
            // Close down and release connections for demo mode
            if (_lastDemoState != _hearingModel.DemoMode)
            {
                _lastDemoState = _hearingModel.DemoMode;
                if (_hearingModel.DemoMode)
                {
                    EndPoll();
                }
                else
                {
                    StartPoll();
                }
            }
        }

        /// <summary>
        /// force makes ForgetSystem act even before the entry flow is completed, so stored lock-ins
        /// and trusted bond records are cleared on any change of OS pairing.
        /// </summary>
        private void PairingProvider_OnPairingChanged(object sender, EventArgs e)
        {
            // disable autoconnect when app level entry is changed
            ForgetSystem(true);
        }

        /// <summary>
        /// When Bluetooth turns off or loses permission and the manager is not suspended,
        /// connections are reset while the descriptor is kept, the discover state goes back to
        /// Undecided, and polling ends.
        /// </summary>
        private async void BleManager_OnStateChanged(BLEState state)
        {
            if (state.IsOffOrUnauthorized() && !_connectionManagerIsSuspended)
            {
                await Reset(false, true);
                await EndPoll();
            }
        }

        /// <summary>
        /// Rebuilds _foundDevices from the UUIDs stored per side and takes _devicesToFind from the
        /// stored lock-in count. It returns false when neither side has a stored UUID, which
        /// StartPoll treats as nothing to reconnect.
        /// </summary>
        private bool FillFoundDevicesList()
        {
            _foundDevices.Clear();
            _devicesToFind = _persistenceManager.LockedInInstruments();
            AddBLEDeviceToFoundDevicesList(_hearingSystemLive.HILeft);
            AddBLEDeviceToFoundDevicesList(_hearingSystemLive.HIRight);
            return _foundDevices.Count > 0;
        }

        /// <summary>
        /// A stored UUID for the instrument's side creates a device object, gives the instrument a
        /// small non-zero ConnectingProgress and copies the device's current state. A missing UUID
        /// marks the side NotUsed. Guid.Parse throws if the stored string is not a GUID.
        /// </summary>
        private void AddBLEDeviceToFoundDevicesList(IHearingInstrument instrument)
        {
            var hearingInstrument = instrument as HearingInstrument;
            var deviceUuid = instrument.Side == HearingInstrumentSide.Left
                ? _persistenceManager.LockInLeftInstrument()
                : _persistenceManager.LockInRightInstrument();
            if (!string.IsNullOrEmpty(deviceUuid))
            {
                var device = _bleManager.CreateDevice(Guid.Parse(deviceUuid));
                _foundDevices.Add(device);
                hearingInstrument.ConnectingProgress = 0.01;
                hearingInstrument.State = device.State.HIState();
            }
            else
            {
                hearingInstrument.State = HearingInstrumentState.NotUsed;
            }
        }

        /// <summary>
        /// Suspend connection manager.
        /// The suspension shall only prevent new connections to be established, but it shall not
        /// become disconnected from currently connected instrument(s)
        /// 
        /// The model will still send events that the connection state has changed
        /// </summary>
        public void SuspendConnectionManager()
        {
            logger.Trace("ConnectionManager Suspended");
            _connectionManagerIsSuspended = true;
        }

        /// <summary>
        /// Resume connection manager
        /// </summary>
        public void ResumeConnectionManager()
        {
            logger.Trace("ConnectionManager Resume");
            _connectionManagerIsSuspended = false;
            StartPoll();
        }

        /// <summary>
        /// Reconnects to previously locked-in instruments. Callers cannot await it, and the outer
        /// catch logs anything thrown. The whole run holds _discoverLock, so it waits for a running
        /// TriggerDiscovery or an earlier StartPoll to release the lock.
        /// </summary>
        public async void StartPoll()
        {
            try
            {
                using (await _discoverLock.LockAsync())
                {
                    logger.Trace(">>>>> StartPoll");
                    // Skips when suspended, in demo mode, with nothing locked in, or with
                    // Bluetooth off or unauthorized. It also skips when devices are already
                    // connected and neither side is still Paired, which means an earlier run is
                    // connecting or connected.
                    if (_connectionManagerIsSuspended ||
                        _hearingModel.DemoMode ||
                        !_persistenceManager.AnyLockedInInstruments() ||
                        _bleManager.State.IsOffOrUnauthorized() ||
                        (_connectedDevices.Count > 0 &&
                         _hearingSystemLive.HILeft.State != HearingInstrumentState.Paired &&
                         _hearingSystemLive.HIRight.State != HearingInstrumentState.Paired))
                    {
                        return;
                    }
                    // The previous run is cancelled and a fresh token is created, so the
                    // connections below belong to this run and EndPoll or a later trigger can stop
                    // them.
                    _cancelPollSource?.Cancel();
                    _cancelPollSource = new CancellationTokenSource();
                    // Locked-in path: refresh the configuration from current OS pairing, then poll
                    // the OS. DiscoverNewHearingSystemException starts a new discovery with the
                    // last seeds. That call is not awaited, and its lock wait completes only after
                    // this run releases the lock. Any other exception falls through to the
                    // stored-UUID path below.
                    if (_persistenceManager.UsesLockedInInstrument())
                    {
                        try
                        {
                            // Entry setting may have changed - recalculate
                            // No need to do it in Poll means in the Undecided path
                            AdjustSystemBasedOnPairingProvider();

                            await PollForConnectedInstruments(_cancelPollSource.Token);
                            return;
                        }
                        catch (DiscoverNewHearingSystemException)
                        {
                            TriggerDiscovery(_seedDeviceLeft, _seedDeviceRight);
                            return;
                        }
                        catch (Exception e)
                        {
                            logger.Warn(e, "Caught unexpected exception");
                        }
                    }
                    if (FillFoundDevicesList() == false)
                    {
                        // error: nothing found in list
                        // state undecided is a hack for recalc of entry point
                        await SetDiscoverStates(ConnectionManagerDiscoverState.Undecided, ConnectionManagerDiscoverIdleStatus.OkCompleteSystem);
                        return;
                    }
                    try
                    {
                        // Check for connecting HIs that would change their state to bonded
                        _foundDevices.ForEach(ForgetSystemIfBondingIsLost);
                        // Each stored device connects concurrently with runHandler set, so each
                        // one runs HandlePlatformState as soon as its platform exists. The lock
                        // stays held until every connection task has completed.
                        var platforms = new List<Task>();
                        foreach (var device in _foundDevices)
                        {
                            platforms.Add(ConnectToDevice(device, _cancelPollSource.Token, true));
                        }
                        // Wait for all connected devices
                        await Task.WhenAll(platforms.ToArray());
                    }
                    catch (Exception e)
                    {
                        logger.Debug("Caught exception while connecting {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Trace(e, "Caught all in StartPoll");
            }
            finally
            {
                logger.Trace("<<<<< StartPoll");
            }
        }

        /// <summary>
        /// The field is nulled before Cancel, so handlers that check _cancelPollSource stop
        /// reacting. Then every connected device is disconnected and the device lists are cleared.
        /// A synchronous exception yields a completed task instead of propagating.
        /// </summary>
        private Task EndPoll()
        {
            try
            {
                var endPollSource = _cancelPollSource;
                _cancelPollSource = null;
                endPollSource?.Cancel();
                return CleanUpCurrentConnectionState();
            }
            catch
            {
                // ignored
                return Task.FromResult<object>(null);
            }
        }

        /// <summary>
        /// The count is the pairing configuration's DeviceCount, minus one when a bimodal side is
        /// locked in, because that side is marked NotUsed. For example, a count of 2 with
        /// BimodalSide.Left locked in gives 1. A count of 0 stays 0.
        /// </summary>
        private void CalculateDevicesToFind()
        {
            // calculate based on pairing configuration and locked in bimodal side
            _devicesToFind = _pairingProvider.Configuration.DeviceCount();
            if (_devicesToFind != 0 && _persistenceManager.BimodalLockedIn() != BimodalSide.None)
            {
                _devicesToFind--;
            }
        }

        /// <summary>
        /// Polls the OS for devices with the service UUIDs until enough are found or connected.
        /// With the entry flow completed, each new device is connected at once in the background.
        /// During the pairing flow, devices are only collected and then connected together at the
        /// end. It returns immediately when nothing is paired at OS level.
        /// </summary>
        private async Task PollForConnectedInstruments(CancellationToken cancellation)
        {
            logger.Trace("PollForConnectedInstruments");
            if (_pairingProvider.Configuration == PairingConfiguration.None)
            {
                return;
            }

            _devicesToConnect.Clear();
            _foundDevices.Clear();
            _connectedDevices.Clear();
            var isInPairingFlow = !_persistenceManager.EntryFlowCompleted();
            CalculateDevicesToFind();

            logger.Trace("Devices to find {0}", _devicesToFind);
            // The delay grows fivefold up to a cap of 500 ms: 10, 50, 250, 500, 500 and so on. The
            // starting value of 10 also marks the first round.
            int DelayBeforeNextPoll = 10;
            while (cancellation.IsCancellationRequested == false)
            {
                // Do a new poll until we get the needed devices
                var devices = await _bleManager.RetrieveDevices(_serviceUuiDs);
                if (cancellation.IsCancellationRequested)
                {
                    return;
                }
                // First round only: any retrieved device with no stored trusted bond information
                // throws DiscoverNewHearingSystemException, which StartPoll answers with a new
                // discovery.
                if (DelayBeforeNextPoll == 10 && devices.Any(d => !GetTrustedBondInformation(d.UUID).HasValue))
                {
                    throw new DiscoverNewHearingSystemException();
                }

                // Devices seen in earlier rounds are skipped. The ConnectToDevice task is not
                // awaited, so polling continues while devices connect.
                foreach (var device in devices.Where(device => !_foundDevices.Contains(device)))
                {
                    logger.Trace("Found Device {0}", device.UUID);
                    _foundDevices.Add(device);
                    if (isInPairingFlow == false)
                    {
                        // In normal (not pairing mode)
                        // connect to device
                        ConnectToDevice(device, cancellation, true);
                    }
                }
                // && binds tighter than ||. The pairing flow stops once enough devices are found,
                // and either mode stops once enough have entered ConnectToDevice, which adds to
                // _connectedDevices before connecting.
                if (isInPairingFlow && _foundDevices.Count >= _devicesToFind ||
                    _connectedDevices.Count >= _devicesToFind)
                    break;

                logger.Trace("Still polling for {0} devices", _devicesToFind - _connectedDevices.Count);
                await Task.Delay(DelayBeforeNextPoll, cancellation);
                DelayBeforeNextPoll = Math.Min(500, DelayBeforeNextPoll*5);
            }
            logger.Trace("Poll completed");
            if (isInPairingFlow)
            {
                await ConnectPlatformsAndHandlePlatformState(cancellation);
            }
        }

        /// <summary>
        /// Connects the found devices one at a time without the state handler, then runs
        /// HandlePlatformState for all of them in parallel with check set. Validation therefore
        /// includes the OS pairing check, and every platform is already in _hiPlatformsToBeAttached
        /// when their states are compared.
        /// </summary>
        private async Task ConnectPlatformsAndHandlePlatformState(CancellationToken cancellationToken)
        {
            var platforms = new List<IHIPlatform>();

            foreach (var device in _foundDevices)
            {
                platforms.Add(await ConnectToDevice(device, cancellationToken, false));
            }
            await Task.WhenAll(platforms.Select(platform => HandlePlatformState(platform, platform.State, true, cancellationToken)));
        }

        /// <summary>
        /// Sums each bound instrument's ConnectingProgress divided by _devicesToFind. For example,
        /// two expected devices at 1.0 and 0.5 give 0.5 + 0.25 = 0.75. With _devicesToFind at 0, a
        /// positive sum becomes infinity, which the setter clamps to 1, and 0/0 gives NaN, which
        /// the setter ignores.
        /// </summary>
        private double GetDiscoveryProgress()
        {
            return _hiPlatformBindings.Where(hi => hi.HearingInstrument != null)
                .Sum(hi => hi.HearingInstrument.ConnectingProgress / _devicesToFind);
        }

        /// <summary>
        /// When progress reaches 1, the state becomes Idle with a complete system and this
        /// instrument becomes Connected. Meanwhile 0.05 is held back per unbonded device. For
        /// example, two unbonded devices show 1.0 - 0.1 = 0.9. BondIfRequired adds 0.05 after its
        /// wait between bonds, and SetDiscoverStates adds 0.05 after bonding, which gives 1.0.
        /// </summary>
        private void HearingInstrument_ConnectionProgressChanged(IHearingInstrument instrument)
        {
            var existingDiscoveryProgress = GetDiscoveryProgress();

            var notBondedCount = _hiPlatformBindings.Count(p => p.HIPlatform.Device.BondedState == BLEBondState.NotBonded);
            if (existingDiscoveryProgress >= 1 && notBondedCount > 0)
            {
                // 5% for bonding
                DiscoverProgress = existingDiscoveryProgress - (notBondedCount * 0.05);
                SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.OkCompleteSystem);
                ((HearingInstrument)instrument).State = HearingInstrumentState.Connected;
            }
            else
            {
                DiscoverProgress = existingDiscoveryProgress;
                if (DiscoverProgress >= 1)
                {
                    SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.OkCompleteSystem);
                    ((HearingInstrument)instrument).State = HearingInstrumentState.Connected;
                }
            }
        }

        /// <summary>
        /// Reads the platform's side, stores its UUID as that side's lock-in, watches its OS bond
        /// state, and binds it to the live instrument of that side. A new binding is added to
        /// _hiPlatformBindings before attaching, so it already counts toward progress and bonding.
        /// An existing binding for the UUID is reattached instead.
        /// </summary>
        private async Task AttachPlatformToSystem(IHIPlatform platform)
        {
            _tracer.CreateAndStart("AttachPlatformToSystem", true);
            _tracer.Log("AttachPlatformToSystem", "FastConnectionManager.AttachPlatformToSystem");
            logger.Trace("FastConnectionManager AttachPlatformToSystem");
            var side = await platform.Get<GNLeftRight>();
            await side.Read();
            if (side.IsLeftSide)
            {
                _persistenceManager.LockInLeftInstrument(platform.Device.UUID.ToString());
            }
            else
            {
                _persistenceManager.LockInRightInstrument(platform.Device.UUID.ToString());
            }
            // Start observing bonding changes in bond state
            platform.Device.OnDeviceBondStateChanged += Device_OnDeviceBondStateChanged;

            logger.Trace("{0} attaching to system", platform.Device.UUID);
            var instrument = (side.IsLeftSide ? _hearingModel.LiveHearingSystem.HILeft : _hearingModel.LiveHearingSystem.HIRight) as HearingInstrument;
            var alreadyAttachedBinding =
                _hiPlatformBindings.SingleOrDefault(e => e.HIPlatform.Device.UUID == platform.Device.UUID) as HIPlatformFastBinding;
            if (alreadyAttachedBinding == null)
            {
                var hiPlatformBinding = new HIPlatformFastBinding();
                DiscoverProgress = GetDiscoveryProgress();

                instrument.ConnectionProgressChanged += HearingInstrument_ConnectionProgressChanged;
                try
                {
                    logger.Trace("Attaching {0}", platform.Device.UUID);
                    _hiPlatformBindings.Add(hiPlatformBinding);

                    // The descriptor is marked complete and supported before attaching. A
                    // product-information failure below overwrites the status with NotSupported,
                    // and TerminateDiscovery then throws.
                    HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.Complete;
                    HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.Supported;

                    await hiPlatformBinding.AttachHearingInstrumentToHIPlatform(instrument, platform, true, GetTrustedBondInformation(platform.Device.UUID));
                }
                catch (DiscoveryAbortedProductInformationException e)
                {
                    logger.Warn(e, "{0} DiscoveryAbortedProductInformationException", platform.Device.UUID);
                    HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.NotSupported;
                    TerminateDiscovery(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedUnsupportedHIs);
                }
            }
            else
            {
                DiscoverProgress = GetDiscoveryProgress();
                await alreadyAttachedBinding.AttachHearingInstrumentToHIPlatform(instrument, platform, true, GetTrustedBondInformation(platform.Device.UUID));
            }
            logger.Trace("{0} Binding is attached", platform.Device.UUID);
            // For interface types below the threshold, a placeholder trusted bond record is stored
            // for this device, so later lookups by its UUID, such as the first-round check in
            // PollForConnectedInstruments, find an entry.
            if (platform.InterfaceType < HIInterfaceType.Palpatine5)
            {
                // store 'fake' TBI - 
                _deviceStorage.SaveTrustedBondInformation(platform.Device, new TrustedBondInformation(0, new byte[0]));
            }
            _tracer.Finish("AttachPlatformToSystem");
        }

        private void Device_OnDeviceBondStateChanged(IBLEDevice device)
        {
            ForgetSystemIfBondingIsLost(device);
        }

        /// <summary>
        /// Only the settled states Bonded and NotBonded are persisted, so intermediate states
        /// neither overwrite the stored value nor trigger anything. A change from stored Bonded to
        /// current NotBonded forgets the whole system with force.
        /// </summary>
        private void ForgetSystemIfBondingIsLost(IBLEDevice device)
        {
            var storedStatus = _persistenceManager.GetDeviceBondState(device);
            var currentStatus = device.BondedState;
            if (storedStatus == currentStatus)
            {
                // No change
                return;
            }
            if (currentStatus == BLEBondState.Bonded || currentStatus == BLEBondState.NotBonded)
            {
                // Save bondingstate
                _persistenceManager.SetDeviceBondState(currentStatus, device.UUID);
            }

            if (storedStatus == BLEBondState.Bonded && currentStatus == BLEBondState.NotBonded)
            {
                // Forget connectionmanager and bonding
                ForgetSystem(true);
            }
        }

        /// <summary>
        /// Runs under _resetLock, so concurrent calls run one after another. Without force it acts
        /// only once the entry flow is completed. It clears the locked-in UUIDs, so the next
        /// StartPoll finds nothing to reconnect.
        /// </summary>
        public async void ForgetSystem(bool force = false)
        {
            using (await _resetLock.LockAsync())
            {
                if (force || _persistenceManager.EntryFlowCompleted())
                {
                    logger.Trace("Stop device bond state changed");
                    await Reset(true, true);
                    _persistenceManager.ClearLockInInstruments();
                    _deviceStorage.ClearTrustedBondInformation();
                    _persistenceManager.EntryFlowCompleted(false);
                    _hearingModel.LiveHearingSystem.ForgetHearingSystemConfiguration();
                }
            }
        }

        /// <summary>
        /// For older interface types, the product ID property holds name bytes, which are turned
        /// into a string for ProductInformation.
        /// </summary>
        private async Task<ProductInformation> GetProductInformationFromP4P5(IHIPlatform platform)
        {
            var deviceName = await platform.Get<GNDevInfoProductID>();
            await deviceName.Read();
            return new ProductInformation(StringProperty.GetStringFromBytes(deviceName.Data));
        }

        /// <summary>
        /// Reads the brand and device ID properties in one platform call. Byte 0 of the brand
        /// property is the brand and byte 1 the device configuration. Values not defined in the
        /// enums fall back to Brand.Unknown and DeviceConfiguration.NotSet. Together with the
        /// device ID they build a BleIdentifier whose name string feeds ProductInformation.
        /// </summary>
        private async Task<ProductInformation> GetProductInformationFromP6AndD(IHIPlatform platform)
        {
            var brandIdProperty = await platform.Get<GNDevInfoBrandID>();
            var deviceId = await platform.Get<GNDevInfoDeviceID>();
            await platform.Read(new IHIProperty[] { brandIdProperty, deviceId }, null);
            var brandByte = brandIdProperty.Data[0];
            var deviceConfigurationByte = brandIdProperty.Data[1];

            var brand = Brand.Unknown;
            if (Enum.IsDefined(typeof(Brand), brandByte))
            {
                brand = (Brand)Enum.ToObject(typeof(Brand), brandByte);
            }
            var deviceConfiguration = DeviceConfiguration.NotSet;
            if (Enum.IsDefined(typeof(DeviceConfiguration), deviceConfigurationByte))
            {
                deviceConfiguration =
                    (DeviceConfiguration)Enum.ToObject(typeof(DeviceConfiguration), deviceConfigurationByte);
            }
            var bleIdentifier = new BleIdentifier((int)deviceId.GetDevInfoDeviceID(), brand) { CalibrationPowerlevel = deviceConfiguration };
            return new ProductInformation(bleIdentifier.ToDeviceNameWithBrandAndVersionInfo());
        }

        /// <summary>
        /// At or above the threshold interface type, the brand and device-ID reader is used. Below
        /// it, the product-ID reader is used.
        /// </summary>
        private Task<ProductInformation> GetProductInformation(IHIPlatform platform)
        {
            if (platform.InterfaceType >= HIInterfaceType.Palpatine5)
            {
                return GetProductInformationFromP6AndD(platform);
            }
            return GetProductInformationFromP4P5(platform);
        }

        /// <summary>
        /// Decides how an instrument on an unlisted platform is refused, then always ends discovery
        /// through TerminateDiscovery, which throws. Without native-brand support the status is
        /// NotSupported. With support but no configured brand it is OnlySupportedByOtherApp. With a
        /// configured brand, a matching product brand gives OnlySupportedByOtherApp and any other
        /// brand gives NotSupported. A BLEDeviceException leaves the status unchanged.
        /// </summary>
        private async Task CheckBrand(IHIPlatform platform)
        {
            try
            {
                HearingSystemDescriptor.HearingSystemSupportedStatus =
                    HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.IsNativeBrandHIsSupported
                        ? (HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.ProductInformationBrand !=
                           ProductInformationBrand.Unknown
                              ? (await GetProductInformation(platform)).Brand ==
                                HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.ProductInformationBrand
                                     ? HearingSystemSupportedStatus.OnlySupportedByOtherApp
                                     : HearingSystemSupportedStatus.NotSupported
                                :
                                HearingSystemSupportedStatus.OnlySupportedByOtherApp)
                        : HearingSystemSupportedStatus.NotSupported;
            }
            catch (BLEDeviceException e)
            {
                logger.Warn(e, "Failed getting product information");
            }
            TerminateDiscovery(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedUnsupportedHIs);
        }

        /// <summary>
        /// Compares the platform's interface type by name with the checker's supported list. Only
        /// when no entry matches does CheckBrand run and end discovery, so an empty list refuses
        /// every platform.
        /// </summary>
        private async Task CheckIfInstrumentPlatformAreSupported(IHIPlatform platform)
        {
            var productInformationPlatform = HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.ProductInformationPlatform;
            var currentDetectedPlatform = platform.InterfaceType.ToString();
            if (productInformationPlatform.All(e => e.ToString() != currentDetectedPlatform))
            {
                await CheckBrand(platform);
            }
        }

        /// <summary>
        /// Resets connections and the descriptor, sets the given discover state, clears the
        /// entry-flow flag, locked-in UUIDs and trusted bond records, and marks every instrument
        /// NotUsed. It always ends by throwing TerminateDiscoveryException, which TriggerDiscovery
        /// catches as a handled end of discovery.
        /// </summary>
        private void TerminateDiscovery(ConnectionManagerDiscoverState state,
            ConnectionManagerDiscoverIdleStatus idle)
        {
            Reset(true, false);
            SetDiscoverStates(state, idle);
            _persistenceManager.EntryFlowCompleted(false);
            _persistenceManager.ClearLockInInstruments();
            _deviceStorage.ClearTrustedBondInformation();
            foreach (var hearingInstrument in _hearingSystemLive.HearingInstruments)
                ((HearingInstrument)hearingInstrument).State = HearingInstrumentState.NotUsed;
            throw new TerminateDiscoveryException("No instruments paired");
        }

        /// <summary>
        /// Applies only when configured to use OS-paired devices and nothing is paired at OS level.
        /// In that case a device offering LeaService ends discovery with both sides missing and
        /// FailedNoPairedHIs.
        /// </summary>
        private async Task CheckIfShouldBePairedInOS(IBLEDevice device)
        {
            if (_configurationManager.UsePairedDevicesForDiscovery && _pairingProvider.Configuration == PairingConfiguration.None)
            {
                List<Guid> guids = new List<Guid>() { GNConstants.LeaService };
                {
                    if ((await device.DiscoverServices(guids)).Count != 0)
                    {
                        HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;
                        TerminateDiscovery(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedNoPairedHIs);
                    }
                }
            }
        }

        /// <summary>
        /// Connects one device, obtains its platform and, when runHandler is set, drives it through
        /// HandlePlatformState. During discovery the connect is bounded by 10000, and a
        /// non-Connected result raises BleDeviceConnectionTimeoutEvent. Otherwise -1 is passed,
        /// with auto connection when the phone requires it. In both cases it then waits in 2 s
        /// steps until the device reports Connected or the token is cancelled.
        /// </summary>
        private async Task<IHIPlatform> ConnectToDevice(IBLEDevice device, CancellationToken cancellation,
            bool runHandler)
        {
            _tracer.CreateAndStart("ConnectToDevice", true);
            _tracer.Log("ConnectToDevice", "FastConnectionManager.ConnectToDevice");
            logger.Trace("FastConnectionManager ConnectToDevice");
            _connectedDevices.Add(device);
            if (_inDiscovery)
            {
                if (await device.Connect(10000, false) != BLEDeviceState.Connected)
                {
                    OnBleDeviceConnectionTimeout(device);
                }
            }
            else
                await device.Connect(-1, _mobileDeviceCapabilities.RequiredConnectionMethod == ConnectionMethod.Auto);

            logger.Trace("{0} Connecting", device.UUID);
            while (!cancellation.IsCancellationRequested &&
                device.State != BLEDeviceState.Connected)
            {
                logger.Trace("{0} waiting for connect", device.UUID);
                await Task.Delay(2000, cancellation);
            }
            logger.Trace("{0} Connected", device.UUID);

            IHIPlatform platform;
            // A platform cached from an earlier connection of this device is reused. Otherwise the
            // manager is asked repeatedly, after the optional post-connect delay, until it returns
            // one. A new platform is cached, queued for attaching and hooked for state and
            // trust-loss events. A null platform without cancellation throws
            // BLEDeviceDisconnectedException.
            _cachedPlatforms.TryGetValue(device, out platform);
            while (!cancellation.IsCancellationRequested && platform == null)
            {
                if (GNConstants.PostConnectDelayInMs > 0)
                {
                    logger.Trace("{0} Delaying MTU request", device.UUID);
                    await Task.Delay(GNConstants.PostConnectDelayInMs, cancellation);
                }
                if (cancellation.IsCancellationRequested)
                    break;
                platform = await _platformDeviceManager.Connect(device, _serviceUuiDs);
                logger.Trace("{0} Got platform {1} CancellationToken {2} RunHandler {3}", device.UUID, platform != null, cancellation.IsCancellationRequested, runHandler);

                if (platform != null && !cancellation.IsCancellationRequested)
                {
                    logger.Trace("{0} Got platform {1}", device.UUID, platform.InterfaceType);
                    _hiPlatformsToBeAttached.Add(platform);

                    platform.OnConnectionStateChanged += Platform_OnConnectionStateChanged;
                    platform.OnLostTrustedConnection += Platform_OnLostTrustedConnection;
                    _cachedPlatforms.Add(device, platform);
                }
                else if (!cancellation.IsCancellationRequested)
                {
                    throw new BLEDeviceDisconnectedException(device);
                }
            }
            // The handler runs once with the platform's current state, and later changes arrive
            // through Platform_OnConnectionStateChanged. The returned platform is null if
            // cancellation ended the loop before one was obtained.
            if (!cancellation.IsCancellationRequested && runHandler && platform != null)
            {
                await HandlePlatformState(platform, platform.State, false, cancellation);
            }
            _tracer.Finish("ConnectToDevice");
            return platform;
        }

        /// <summary>
        /// A lost trusted connection stops the run and disconnects every device before
        /// TrustedConnectionLost is raised.
        /// </summary>
        private async void Platform_OnLostTrustedConnection(IHIPlatform platform)
        {
            await EndPoll();
            TrustedConnectionLost?.Invoke();
        }

        public event DiscoverStateChanged DiscoverStateChanged;
        public event DiscoverProgressChanged DiscoverProgressChanged;
        public event TrustedBondPhaseChanged TrustedBondPhaseChanged;
        public event TrustedBondRequired TrustedBondRequired;
        public event TrustedConnectionLost TrustedConnectionLost;

        /// <summary>
        /// Events that arrive while no run is active are ignored. Otherwise the state is handled
        /// with the current run's token.
        /// </summary>
        private void Platform_OnConnectionStateChanged(IHIPlatform platform, HIPlatformConnectionState state)
        {
            if (_cancelPollSource == null) return;
            try
            {
                HandlePlatformState(platform, state, false, _cancelPollSource.Token);
            }
            catch (Exception e)
            {
                // Catch errors and pass everything else on
                logger.Warn(e, "{0} Unhandled exception in connection state changed: {1}", platform.Device.UUID, state);
            }
        }

        /// <summary>
        /// Tries to reuse stored trusted bond information. It returns false when none is stored or
        /// the shared index is not supported, which makes HandlePlatformState create a new bond. It
        /// returns true on success and also on cancellation. AuthException and
        /// BLEDeviceWriteException are retried at once with no limit and no delay.
        /// </summary>
        private async Task<bool> EstablishTrustedBond(IHIPlatform platform, CancellationToken cancellationToken)
        {
            var trustedBondInformation = GetTrustedBondInformation(platform.Device.UUID);
            if (trustedBondInformation != null)
            {
                while (true)
                {
                    try
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return true;
                        }
                        await platform.EstablishTrustedBond(trustedBondInformation.Value);
                        return true;
                    }
                    catch (SharedIndexNotSupportedException e)
                    {
                        logger.Debug("SharedIndexNotSupportedException: {0}", e);
                        return false;
                    }
                    catch (AuthException e)
                    {
                        logger.Debug("AuthException: {0}", e);
                        continue;

                    }
                    catch (BLEDeviceWriteException e)
                    {
                        logger.Debug("BLEDeviceWriteException: {0}", e);
                        continue;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Handles the bonding in android.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// We shall only try to bond when we are sure that we really do not have a bond,
        /// otherwise, connections will get messed up.
        /// </remarks>
        private async Task<bool> BondAutomatically(IHIPlatform platform, CancellationToken cancellationToken)
        {
            var bonded = false;
            if (!cancellationToken.IsCancellationRequested)
            {
                var device = platform.Device;
                if (cancellationToken.IsCancellationRequested)
                {
                    logger.Trace("{0} Cancelling before bonding", device.UUID);
                }
                logger.Trace("{0} streaming supported need bond", platform.Device.UUID);
                // Allows up to three CreateBond attempts: --retryCount passes at 2, 1 and 0 and
                // fails at -1. The loop also ends when the device is Bonded or the token is
                // cancelled, with 400 ms after each failed attempt. It returns true only if an
                // attempt in this call succeeded, so a device already bonded on entry returns
                // false.
                var retryCount = 3;
                while (!cancellationToken.IsCancellationRequested &&
                       device.BondedState != BLEBondState.Bonded &&
                       --retryCount >= 0)
                {
                    logger.Trace("{0} will not bond", device.UUID);
                    await device.CreateBond();
                    if (device.BondedState != BLEBondState.Bonded)
                    {
                        logger.Warn("{0} bond failed", device.UUID);
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            await Task.Delay(400);
                        }
                    }
                    else
                    {
                        logger.Trace("{0}  bond succeeded", device.UUID);
                        bonded = true;
                    }
                }
            }
            return bonded;
        }

        /// <summary>
        /// Creates a new trusted bond after stored information failed. It marks the descriptor as
        /// needing a bond, records rechargeability and the default method, sets NotTrustedConnected
        /// and raises TrustedBondRequired. With a passcode method the OnPasscodeRequired callback
        /// supplies the passcode, which stays empty when the callback is unset. Otherwise the bond
        /// is created through boot. The result is saved per device.
        /// </summary>
        private async Task CreateTrustedBond(IHIPlatform platform, CancellationToken cancellationToken)
        {
            // Captured once, so the loop stays tied to the run that was active at entry even if
            // _cancelPollSource is replaced meanwhile.
            var timeoutSource = _cancelPollSource;
            // Auth exception can cause discovery error bacause of the I ack
            HearingSystemDescriptor.TrustedBondRequired = true;
            HearingSystemDescriptor.IsRechargeableSupported = await GetIsRechargeable(platform);
            HearingSystemDescriptor.TrustedBondMethod = HIPlatformTrustedBondMethod.WithoutPasscode;
            TrustedBondPhase = ConnectionManagerTrustedBondPhase.NotTrustedConnected;
            TrustedBondRequired?.Invoke();
            var retryCount = 5;
            while (!timeoutSource.IsCancellationRequested)
            {
                try
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    {
                        if (platform.TrustedBondMethod == HIPlatformTrustedBondMethod.WithPasscode)
                        {
                            var passcode = string.Empty;
                            if (OnPasscodeRequired != null)
                            {
                                // Get Authentication passcode from user
                                passcode = await OnPasscodeRequired(platform, cancellationToken);
                            }
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                            var deviceStorage = _deviceStorage;
                            var device = platform.Device;

                            deviceStorage.SaveTrustedBondInformation(device,
                                await platform.CreateTrustedBondUsingPasscode(passcode));
                        }
                        else
                        {
                            var deviceStorage = _deviceStorage;
                            var device = platform.Device;
                            deviceStorage.SaveTrustedBondInformation(device,
                                await platform.CreateTrustedBondUsingBoot(cancellationToken));
                        }
                    }
                    break;
                }
                catch (BLEDeviceDisconnectedException)
                {
                    if (timeoutSource.IsCancellationRequested)
                    {
                        break;
                    }
                    throw;
                }
                catch (TrustedBondTimeoutException e)
                {
                    if (!timeoutSource.IsCancellationRequested)
                    {
                        timeoutSource.Cancel();
                        // reset
                        await Reset(false, false);
                        await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedTimeout);
                        ExceptionDispatchInfo.Capture(e).Throw();
                    }
                }
                catch (AuthNotAcceptedException)
                {
                    // Handle separately
                    if (--retryCount == 0)
                        throw;
                }
                catch (BLEDeviceException)
                {
                    if (--retryCount == 0)
                        throw;
                }
            }
        }

        /// <summary>
        /// Runs the OS-pairing check only when checkIfPairingRequired is set, then the platform
        /// support check. Either can end discovery by throwing TerminateDiscoveryException. A
        /// BLEDeviceException is swallowed only if the run is already cancelled.
        /// </summary>
        private async Task ValidateInstrument(IHIPlatform platform, CancellationToken cancelToken, bool checkIfPairingRequired)
        {
            try
            {
                if (checkIfPairingRequired)
                {
                    await CheckIfShouldBePairedInOS(platform.Device);
                }
                await CheckIfInstrumentPlatformAreSupported(platform);
            }
            catch (BLEDeviceException)
            {
                if (cancelToken.IsCancellationRequested == false)
                    throw;
            }
        }

        /// <summary>
        /// Connected outside bond creation: reuse a stored bond, or validate and create a new one.
        /// Ready: validate, report TrustedConnected if every queued platform is Ready, switch to
        /// DiscoverKnownHIs and attach. Other states: an unexpected Disconnected reports
        /// FailedHIsDisconnected and throws. If some queued platform is neither Ready nor waiting
        /// for boot while another waits for boot, it returns before updating the phase.
        /// </summary>
        private async Task HandlePlatformState(IHIPlatform platform,
            HIPlatformConnectionState state, bool check, CancellationToken cancellationToken)
        {
            logger.Trace("{0} Start Platform State Change {1} in trusted bond {2} {3}", platform.Device.UUID, platform.State, platform.InTrustedBondCreation, TrustedBondPhase);
            if (state == HIPlatformConnectionState.Connected && !platform.InTrustedBondCreation)
            {
                if (!await EstablishTrustedBond(platform, cancellationToken))
                {
                    await ValidateInstrument(platform, cancellationToken, check);
                    await CreateTrustedBond(platform, cancellationToken);
                }
            }
            else if (state == HIPlatformConnectionState.Ready)
            {
                await ValidateInstrument(platform, cancellationToken, check);
                if (_hiPlatformsToBeAttached.All(e => e.State == HIPlatformConnectionState.Ready))
                {
                    TrustedBondPhase = ConnectionManagerTrustedBondPhase.TrustedConnected;
                }
                SetDiscoverStates(ConnectionManagerDiscoverState.DiscoverKnownHIs, ConnectionManagerDiscoverIdleStatus.NotIdle);
                await AttachPlatformToSystem(platform);
            }
            else
            {
                // handle unexpected disconnection outside trusted bond creation
                if (state == HIPlatformConnectionState.Disconnected &&
                    !platform.InTrustedBondCreation)
                {
                    // DiscoverState is passed unchanged, so only the idle status moves to failed.
                    await SetDiscoverStates(DiscoverState, ConnectionManagerDiscoverIdleStatus.FailedHIsDisconnected);
                    throw new BLEDeviceDisconnectedException(platform.Device);
                }
                if (!_hiPlatformsToBeAttached.All(
                        p => p.State == HIPlatformConnectionState.WaitingForBoot ||
                             p.State == HIPlatformConnectionState.Ready))
                {
                    if (_hiPlatformsToBeAttached.Any(
                        p => p.State == HIPlatformConnectionState.WaitingForBoot))
                    {
                        logger.Trace("{0} Leaving in state {1} {2}", platform.Device.UUID, platform.State, TrustedBondPhase);
                        return;
                    }
                }
            }
            // The switch reads platform.State rather than the state argument, so it reflects any
            // change made during the awaited steps above.
            if (cancellationToken.IsCancellationRequested) { return; }
            switch (platform.State)
            {
                case HIPlatformConnectionState.Disconnecting:
                case HIPlatformConnectionState.Disconnected:
                    {
                        // Disconnecting or Disconnected during bond creation becomes NotConnected.
                        // Outside bond creation the phase returns to None.
                        TrustedBondPhase = platform.InTrustedBondCreation
                            ? ConnectionManagerTrustedBondPhase.NotConnected
                            : ConnectionManagerTrustedBondPhase.None;
                        break;
                    }
                case HIPlatformConnectionState.Connected:
                    {
                        TrustedBondPhase = platform.InTrustedBondCreation
                             ? ConnectionManagerTrustedBondPhase.ConnectedToNotTrustedInstrument
                             : ConnectionManagerTrustedBondPhase.Connected;
                        break;
                    }
                case HIPlatformConnectionState.StartingTrustedBond:
                    {
                        TrustedBondPhase = ConnectionManagerTrustedBondPhase.StartingTrustedBond;
                        break;
                    }
                case HIPlatformConnectionState.WaitingForBoot:
                    {
                        TrustedBondPhase = ConnectionManagerTrustedBondPhase.WaitingForBoot;
                        break;
                    }
                case HIPlatformConnectionState.TrustedBondStarted:
                    {
                        TrustedBondPhase = ConnectionManagerTrustedBondPhase.Connecting;
                        break;
                    }
                case HIPlatformConnectionState.TrustedBondCreated:
                    {
                        TrustedBondPhase = ConnectionManagerTrustedBondPhase.Connecting;
                        break;
                    }
                case HIPlatformConnectionState.Ready:
                    {
                        if (_hiPlatformsToBeAttached.All(e => e.State == HIPlatformConnectionState.Ready))
                        {
                            TrustedBondPhase = ConnectionManagerTrustedBondPhase.TrustedConnected;
                        }
                        break;
                    }
            }
            logger.Trace("{0} End Platform State Change {1} {2}", platform.Device.UUID, platform.State, TrustedBondPhase);
        }

        /// <summary>
        /// Disconnects the run's devices in parallel and clears the found and connected lists.
        /// _connectedDevices is cleared only after all disconnects have completed.
        /// </summary>
        private async Task CleanUpCurrentConnectionState()
        {
            _devicesToConnect.Clear();
            _foundDevices.Clear();
            await Task.WhenAll(
                _connectedDevices.Select(d => d.Disconnect())
                );
            _connectedDevices.Clear();
        }

        /// <summary>
        /// A new value is pushed to every bound platform. Setting the same value again does
        /// nothing.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    _hiPlatformBindings.ForEach(p => p.HIPlatform.Enabled = value);
                }
            }
        }

        /// <summary>
        /// All bound platforms are disabled in parallel before Enabled becomes false.
        /// </summary>
        public async Task DisableConnections()
        {
            await Task.WhenAll(_hiPlatformBindings.Select((g, p) => g.HIPlatform.DisablePlatform()));
            Enabled = false;
        }

        /// <summary>
        /// All bound platforms are resumed in parallel before Enabled becomes true.
        /// </summary>
        public async Task ResumeConnections()
        {
            await Task.WhenAll(_hiPlatformBindings.Select((g, p) => g.HIPlatform.ResumePlatform()));
            Enabled = true;
        }

        #endregion

        #region Discover


        public ConnectionManagerDiscoverState DiscoverState { get; protected set; }

        public ConnectionManagerDiscoverIdleStatus DiscoverIdleStatus { get; protected set; }

        /// <summary>
        /// The requested idle status is replaced by FailedBluetoothOff whenever the BLE manager is
        /// not Ready. Nothing happens unless the state or status changes, so repeated calls raise
        /// DiscoverStateChanged only once. The first Idle with a complete system after a discovery
        /// began bonds the devices in the OS and adds 0.05 progress before the event is raised.
        /// </summary>
        private async Task SetDiscoverStates(ConnectionManagerDiscoverState discoverState,
            ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            _bleManager.Initialize();
            discoverIdleStatus = (_bleManager.State == BLEState.Ready)
            ? discoverIdleStatus
            : ConnectionManagerDiscoverIdleStatus.FailedBluetoothOff;
            if (discoverState != DiscoverState || discoverIdleStatus != DiscoverIdleStatus)
            {
                DiscoverState = discoverState;
                DiscoverIdleStatus = discoverIdleStatus;

                if (discoverState == ConnectionManagerDiscoverState.Idle &&
                    discoverIdleStatus == ConnectionManagerDiscoverIdleStatus.OkCompleteSystem &&
                    _entryFlowBondingRequired)
                {
                    await BondIfRequired();
                    DiscoverProgress += 0.05;
                }

                DiscoverStateChanged?.Invoke(DiscoverState, DiscoverIdleStatus);
            }
        }

        /// <summary>
        /// Under _bondLock, bonds each bound device that is NotBonded, one at a time. It waits
        /// GNConstants.BondingDelay between consecutive bonds and adds 0.05 progress per wait. The
        /// filter is evaluated lazily, so a device that becomes bonded before its turn is skipped.
        /// The flag is cleared afterwards, so this runs once per discovery.
        /// </summary>
        private async Task BondIfRequired()
        {
            using (await _bondLock.LockAsync())
            {
                var waitFirstTime = true;
                foreach (var hiPlatformBinding in _hiPlatformBindings.Where(p => p.HIPlatform.Device.BondedState == BLEBondState.NotBonded))
                {
                    if (waitFirstTime == false)
                    {
                        logger.Trace("Waiting 5 seconds between bond operations");
                        await Task.Delay(GNConstants.BondingDelay);
                        DiscoverProgress += 0.05;
                    }
                    await BondAutomatically(hiPlatformBinding.HIPlatform, CancellationToken.None);
                    waitFirstTime = false;
                }
                _entryFlowBondingRequired = false;
            }
        }

        /// <summary>
        /// Values above 1 become 1. A change of 0.01 or less, NaN and negative infinity are
        /// ignored, so small jitters raise no event. For example, from 0.50, setting 0.505 is
        /// ignored while 0.52 is stored and reported.
        /// </summary>
        public double DiscoverProgress
        {
            get { return _discoverProgress; }
            private set
            {
                if (value > 1)
                {
                    value = 1;
                }
                if (Math.Abs(value - _discoverProgress) > 0.01 && !double.IsInfinity(value))
                {
                    logger.Trace("Discover progress {0}", value);
                    _discoverProgress = value;
                    DiscoverProgressChanged?.Invoke(DiscoverProgress);
                }
            }
        }

        /// <summary>
        /// Every assignment is logged, but TrustedBondPhaseChanged is raised only when the phase
        /// actually changes.
        /// </summary>
        public ConnectionManagerTrustedBondPhase TrustedBondPhase
        {
            get { return _trustedBondPhase; }
            internal set
            {
                logger.Trace("FastConnectionManager SetTrustedBondPhase: {0}", value);
                if (value != _trustedBondPhase)
                {
                    _trustedBondPhase = value;
                    TrustedBondPhaseChanged?.Invoke(TrustedBondPhase);
                }
            }
        }

        /// <summary>
        /// Asked for the user's passcode when a platform needs a passcode bond. CreateTrustedBond
        /// uses an empty passcode when this is unset.
        /// </summary>
        public PasscodeRequired OnPasscodeRequired { get; set; }

        /// <summary>
        /// True only when a pairing provider exists and its configuration is anything other than
        /// None.
        /// </summary>
        public bool AnyHearingInstrumentsPairedAtOSLevel()
        {
            return _pairingProvider != null && _pairingProvider.Configuration != PairingConfiguration.None;
        }

        /// <summary>
        /// Suspends the discovery of hearing instruments.
        /// </summary>
        public void SuspendDiscovery()
        {
            _discoverySuspended = true;
            EndPoll();
        }

        /// <summary>
        /// Resumes the discovery of hearing instruments.
        /// </summary>
        public void ResumeDiscovery()
        {
            _discoverySuspended = false;
            StartPoll();
        }

        public bool DiscoverySuspended()
        {
            return _discoverySuspended;
        }

        /// <summary>
        /// If a discovery is running, its token source is detached and cancelled and connections
        /// are reset, keeping the descriptor, before the new discovery starts.
        /// </summary>
        public async void TriggerDiscoveryAttempt(bool retryIfNoPairedHIsFound = false, Guid? seededDeviceIdLeft = null,
            Guid? seededDeviceIdRight = null)
        {
            if (_inDiscovery)
            {
                var timeoutSource = _cancelPollSource;
                _cancelPollSource = null;
                timeoutSource?.Cancel();
                await Reset(false, true);
            }
            await TriggerDiscovery(seededDeviceIdLeft, seededDeviceIdRight);
        }

        /// <summary>
        /// Finds and connects a new hearing system. Without seeds it asks the OS for connected
        /// instruments through DiscoverHearingSystem. With seeds it creates devices for the given
        /// UUIDs, locks them in and connects them directly. The new token source replaces the old
        /// one before the old is cancelled, and the lock is awaited with the new token, so a later
        /// trigger cancels one still waiting.
        /// </summary>
        private async Task TriggerDiscovery(Guid? seededDeviceIdLeft = null,
            Guid? seededDeviceIdRight = null)
        {
            if (_hearingModel.DemoMode)
            {   // Do not initiate sound implant hiscanner in demo mode
                // otherwise the backdoor to see instruments with sound implants is open.
                return;
            }
            var localTimeoutSource = _cancelPollSource;
            _cancelPollSource = new CancellationTokenSource();
            var timeoutSource = _cancelPollSource;
            try
            {
                // Set so that the first Idle with a complete system in this run triggers OS
                // bonding in SetDiscoverStates.
                _inDiscovery = true;
                _entryFlowBondingRequired = true;
                localTimeoutSource?.Cancel();
                using (await _discoverLock.LockAsync(timeoutSource.Token))
                {
                    // Cancel any lingering connections
                    logger.Trace("TriggerDiscoveryAttempt");
                    // Stored lock-ins are cleared and everything is reset before searching, so the
                    // result reflects only this discovery.
                    HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.Undecided;
                    _persistenceManager.ClearLockInInstruments();
                    await Reset(true, true);
                    if (seededDeviceIdLeft == null && seededDeviceIdRight == null)
                    {
                        // make sure we don't resend seeds in next round
                        _seedDeviceLeft = null;
                        _seedDeviceRight = null;
                        // Unseeded discovery turns off the locked-in path, so a later StartPoll
                        // fills devices from stored UUIDs instead of polling the OS.
                        _persistenceManager.UsesLockedInInstrument(false);
                        logger.Trace("TriggerDiscoveryAttempt");
                        // Only scan if Bluetooth is On
                        if (_bleManager.State == BLEState.Ready)
                        {
                            if (_pairingProvider != null)
                            {
                                // If nothing is paired at OS level, discovery ends at once with
                                // FailedNoPairedHIs.
                                if (_pairingProvider.Configuration == PairingConfiguration.None)
                                {
                                    await
                                        SetDiscoverStates
                                            (
                                                ConnectionManagerDiscoverState.Idle,
                                                ConnectionManagerDiscoverIdleStatus.FailedNoPairedHIs
                                            );
                                    return;
                                }
                                try
                                {
                                    await SetDiscoverStates
                                        (
                                            ConnectionManagerDiscoverState.DiscoverUnknownHIs,
                                            DiscoverIdleStatus
                                        );
                                    await DiscoverHearingSystem(timeoutSource.Token);
                                    if (!timeoutSource.IsCancellationRequested)
                                    {
                                        HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.Supported;
                                    }
                                    _inDiscovery = false;
                                    return;
                                }
                                catch (DiscoverNewHearingSystemException)
                                {
                                    // NOP handled by idle
                                    _inDiscovery = false;
                                    return;
                                }
                                catch (TerminateDiscoveryException)
                                {
                                    // NOP handled by idle
                                    _inDiscovery = false;
                                    return;
                                }
                                catch (AuthNotAcceptedException e)
                                {
                                    HandleTriggerException(e, timeoutSource,
                                        ConnectionManagerDiscoverIdleStatus.FailedTrustedBondAuthNotAccepted);
                                    _inDiscovery = false;
                                    return;
                                }
                                catch (PasscodeBlockedException e)
                                {
                                    HandleTriggerException(e, timeoutSource,
                                        ConnectionManagerDiscoverIdleStatus.FailedTrustedBondAuthBlocked);
                                    _inDiscovery = false;
                                    return;
                                }
                                catch (Exception e)
                                {
                                    HandleTriggerException(e, timeoutSource,
                                        ConnectionManagerDiscoverIdleStatus.FailedUnexpectedError);
                                    _inDiscovery = false;
                                    return;
                                }
                            }
                            // Reached only without a pairing provider. The outer catch turns this
                            // into an Idle state with an unexpected-error status.
                            throw new Exception("Cannot call TriggerDiscoveryAttempt with no seed and without pairing provider");
                        }
                        await SetDiscoverStates(ConnectionManagerDiscoverState.Idle,
                            ConnectionManagerDiscoverIdleStatus.FailedBluetoothOff);
                        _inDiscovery = false;
                        return;
                    }
                    // User supplied seeding.
                    _seedDeviceLeft = seededDeviceIdLeft;
                    _seedDeviceRight = seededDeviceIdRight;
                    _persistenceManager.UsesLockedInInstrument(true);
                    _foundDevices.Clear();
                    if (seededDeviceIdLeft != null)
                    {
                        _foundDevices.Add(_bleManager.CreateDevice(seededDeviceIdLeft.Value));
                        _persistenceManager.LockInLeftInstrument(seededDeviceIdLeft.Value.ToString());
                    }
                    if (seededDeviceIdRight != null)
                    {
                        _foundDevices.Add(_bleManager.CreateDevice(seededDeviceIdRight.Value));
                        _persistenceManager.LockInRightInstrument(seededDeviceIdRight.Value.ToString());
                    }
                    // The configuration follows the seed count: two seeds give Binaural, and one
                    // seed gives the monaural side that was seeded.
                    _devicesToFind = _foundDevices.Count();
                    HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.Complete;
                    if (_devicesToFind == 2)
                    {
                        HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.Binaural;
                    }
                    else if (seededDeviceIdLeft != null)
                    {
                        HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralLeft;
                    }
                    else
                    {
                        HearingSystemDescriptor.HearingSystemConfiguration =
                            HearingSystemConfiguration.MonauralRight;
                    }
                    // Try to connect to found instruments                    
                    try
                    {
                        await SetDiscoverStates
                            (
                                ConnectionManagerDiscoverState.DiscoverUnknownHIs,
                                DiscoverIdleStatus
                            );
                        await ConnectPlatformsAndHandlePlatformState(timeoutSource.Token);
                        if (!timeoutSource.IsCancellationRequested)
                        {
                            HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.Supported;
                        }
                    }
                    catch (TerminateDiscoveryException)
                    {
                        _persistenceManager.ClearLockInInstruments();
                    }
                    catch (Exception e)
                    {
                        _persistenceManager.ClearLockInInstruments();
                        HandleTriggerException(e, timeoutSource);
                    }
                    _inDiscovery = false;
                }
            }
            catch (Exception e)
            {
                HandleTriggerException(e, timeoutSource);
                _inDiscovery = false;
            }
        }

        /// <summary>
        /// Acts only for the first failure of a run: it cancels that run's token, resets
        /// connections while keeping the descriptor, clears _cancelPollSource and sets Idle. Later
        /// calls with the already cancelled token do nothing.
        /// </summary>
        private void HandleTriggerException(
            Exception ex,
            CancellationTokenSource token,
            ConnectionManagerDiscoverIdleStatus nextDiscoverIdleState = ConnectionManagerDiscoverIdleStatus.FailedUnexpectedError)
        {
            logger.Warn(ex, "Got exception while discover hearing instruments");
            if (!token.IsCancellationRequested)
            {
                token.Cancel();
                Reset(false, false);
                _cancelPollSource = null;
                if (DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.NotIdle)
                {
                    // only set nextDiscoverIdleState if we do not already have a failed state
                    // e.g. failed bluetooth off
                    SetDiscoverStates(ConnectionManagerDiscoverState.Idle, nextDiscoverIdleState);
                }
                else
                {
                    // stick with existing state
                    SetDiscoverStates(ConnectionManagerDiscoverState.Idle, DiscoverIdleStatus);
                }
            }
        }

        /// <summary>
        /// Checks if a given platform has a LN type unit.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> GetIsRechargeable(IHIPlatform hiPlatform)
        {
            // Interface types below the threshold count as not rechargeable without reading
            // anything. Otherwise the device ID is decoded through BleIdentifier and its battery
            // size decides. A read failure counts as not rechargeable.
            var hasRechargeableBatteryPlatform = hiPlatform.InterfaceType >= HIInterfaceType.Palpatine6;
            if (!hasRechargeableBatteryPlatform)
                return false;
            try
            {
                var devIdProperty = await hiPlatform.Get<GNDevInfoDeviceID>();
                await devIdProperty.Read();
                var deviceId = new BleIdentifier((int)devIdProperty.GetDevInfoDeviceID());
                return deviceId.BatterySize.IsRechargeableBattery();
            }
            catch (BLEDeviceException)
            {
                // Probably no supported by platform
                return false;
            }
        }

        /// <summary>
        /// Polls the OS for LeaService devices until at least _devicesToFind are present, then
        /// hands them on. The delays are 10, 50, 250, then 500 ms. On the 15th short poll, after 10
        /// + 50 + 250 + 11 × 500 = 5810 ms of delays, it reports which sides are missing, sets
        /// FailedHIsDisconnected and throws TerminateDiscoveryException.
        /// </summary>
        private async Task DiscoverHearingSystem(CancellationToken cancelToken)
        {
            var DelayBeforeNextPoll = 10;
            var pollCount = 0;
            CalculateDevicesToFind();
            List<IBLEDevice> connectedInstruments;
            do
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return;
                }

                {
                    var devices = await _bleManager.RetrieveDevices(new List<Guid>() { GNConstants.LeaService });
                    connectedInstruments = devices;
                }
                pollCount++;
                if (connectedInstruments.Count < _devicesToFind)
                {
                    if (pollCount == 15)
                    {
                        // error: got too many polls and not found both right and left
                        await SetIncompleteSystemStatus(connectedInstruments);
                        await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedHIsDisconnected);
                        throw new TerminateDiscoveryException();
                    }
                    await Task.Delay(DelayBeforeNextPoll, cancelToken);
                    DelayBeforeNextPoll = Math.Min(500, 5 * DelayBeforeNextPoll);
                    continue;
                }

                await TriggerDiscoverPolledInstruments(connectedInstruments, cancelToken);
                break;
            } while (!cancelToken.IsCancellationRequested);
        }

        /// <summary>
        /// Zero devices means both sides are missing. With one device, the missing side follows the
        /// pairing configuration, and for Both the present device is asked which side it is. Two or
        /// more devices leave the status unchanged.
        /// </summary>
        private async Task SetIncompleteSystemStatus(IReadOnlyList<IBLEDevice> connectedInstruments)
        {
            if (connectedInstruments.Count == 0)
            {
                HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;
            }
            else if (connectedInstruments.Count == 1)
            {
                switch (_pairingProvider.Configuration)
                {
                    case PairingConfiguration.Left:
                        HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteLeftSideMissing;
                        break;
                    case PairingConfiguration.Right:
                        HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteRightSideMissing;
                        break;
                    case PairingConfiguration.Both:
                        await ReportMissingSide(connectedInstruments);
                        break;
                }
            }
        }

        /// <summary>
        /// Connects the first device and reads the side characteristic of its LeaService. A first
        /// byte of 0 is taken as Left, so the right side is reported missing, and any other value
        /// as Right. Any step that finds nothing leaves the status unchanged.
        /// </summary>
        private async Task ReportMissingSide(IReadOnlyList<IBLEDevice> connectedInstruments)
        {
            var connectedInstrument = connectedInstruments.FirstOrDefault();
            if (connectedInstrument != null)
            {
                var state = await connectedInstrument.Connect(-1, true);
                if (state == BLEDeviceState.Connected)
                {
                    var services = await connectedInstrument.DiscoverServices(new List<Guid>() { GNConstants.LeaService });
                    var liteOneService = services.FirstOrDefault();
                    if (liteOneService != null)
                    {
                        var characteristics = await liteOneService.DiscoverCharacteristics(new List<Guid> { GNConstants.LeaSide });
                        var sideCharacteristic = characteristics.FirstOrDefault();
                        if (sideCharacteristic != null)
                        {
                            await sideCharacteristic.Read();
                            if (sideCharacteristic.Data != null && sideCharacteristic.Data.Length > 0)
                            {
                                var side = sideCharacteristic.Data[0] == 0 ? HearingInstrumentSide.Left : HearingInstrumentSide.Right;

                                HearingSystemDescriptor.DiscoveredHearingSystemStatus =
                                    side == HearingInstrumentSide.Left
                                        ? DiscoveredHearingSystemStatus.IncompleteRightSideMissing
                                        : DiscoveredHearingSystemStatus.IncompleteLeftSideMissing;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each connected device's link state to the instrument whose UUID string matches:
        /// Connected stays Connected, and any other state becomes Paired. The right instrument is
        /// the first parameter and the left the second.
        /// </summary>
        private void HIStateSync(HearingInstrument rightInstrument, HearingInstrument leftInstrument)
        {
            foreach (var connectedDevice in _connectedDevices)
            {
                HearingInstrumentState hiState;
                if (connectedDevice.State == BLEDeviceState.Connected) { hiState = HearingInstrumentState.Connected; }
                else { hiState = HearingInstrumentState.Paired; }

                {
                    if (leftInstrument.UUID != null)
                    {
                        if (connectedDevice.UUID.ToString() == leftInstrument.UUID)
                        {
                            leftInstrument.State = hiState;
                        }
                    }
                }
                {
                    if (rightInstrument.UUID != null)
                    {
                        if (connectedDevice.UUID.ToString() == rightInstrument.UUID)
                        {
                            rightInstrument.State = hiState;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With nothing paired, both sides become NotUsed and the configuration None, unless
        /// locked-in instruments are used and scanning is enabled. With Both, the configuration is
        /// Binaural, or with a bimodal side locked in, the opposite monaural side with the bimodal
        /// side NotUsed. With Left or Right, it is that monaural side and the other side is
        /// NotUsed. The sides in use take their state from connected devices.
        /// </summary>
        private void AdjustSystemBasedOnPairingProvider()
        {
            var hiLeft = _hearingSystemLive.HILeft as HearingInstrument;
            var hiRight = _hearingSystemLive.HIRight as HearingInstrument;
            if (_pairingProvider.Configuration == PairingConfiguration.None)
            {
                if (_persistenceManager.UsesLockedInInstrument() == false || _configurationManager.UseScanForDiscovery == false)
                {
                    HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;
                    HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.None;
                    hiLeft.State = HearingInstrumentState.NotUsed;
                    hiRight.State = HearingInstrumentState.NotUsed;
                }
            }
            else
            {
                if (_pairingProvider.Configuration == PairingConfiguration.Both)
                {
                    var bimodalSide = _persistenceManager.BimodalLockedIn();
                    if (bimodalSide == BimodalSide.None)
                    {
                        HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.Binaural;

                        HIStateSync(hiRight, hiLeft);
                    }
                    else if (bimodalSide == BimodalSide.Left)
                    {
                        HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralRight;
                        HIStateSync(hiRight, hiLeft);
                        hiLeft.State = HearingInstrumentState.NotUsed;
                    }
                    else
                    {
                        HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralLeft;
                        HIStateSync(hiRight, hiLeft);
                        hiRight.State = HearingInstrumentState.NotUsed;
                    }
                }
                else if (_pairingProvider.Configuration == PairingConfiguration.Left)
                {
                    HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralLeft;
                    HIStateSync(hiRight, hiLeft);
                    hiRight.State = HearingInstrumentState.NotUsed;
                }
                else if (_pairingProvider.Configuration == PairingConfiguration.Right)
                {
                    HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralRight;
                    HIStateSync(hiRight, hiLeft);
                    hiLeft.State = HearingInstrumentState.NotUsed;
                }
            }
        }

        /// <summary>
        /// Compares how many devices expose the app's service UUIDs with how many expose
        /// LeaService. Equal counts configure the system and connect all devices in parallel. A
        /// smaller but non-zero count is handled as a bimodal system through the first matching
        /// device. Zero reports unsupported instruments.
        /// </summary>
        private async Task TriggerDiscoverPolledInstruments(List<IBLEDevice> connectedInstruments, CancellationToken cancelToken)
        {
            var serviceDevices = await _bleManager.RetrieveDevices(_serviceUuiDs);
            var allFound = serviceDevices.Count == connectedInstruments.Count;
            if (allFound)
            {
                AdjustSystemBasedOnPairingProvider();
                HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.Complete;
                await Task.WhenAll(connectedInstruments.Select(e => ConnectToDevice(e, cancelToken, true)));
            }
            else
            {
                // Was it a sound implant that responed?
                if (serviceDevices.Count > 0)
                {
                    await HandleCochlearPairedDevices(serviceDevices[0], cancelToken);
                }
                else
                {
                    HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;
                    await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedUnsupportedHIs);
                }
            }
        }

        /// <summary>
        /// Treats the device as the only side served here, so one fewer device is expected. It
        /// reads a one-byte side value from a fixed characteristic of the LeaService. A value of 1
        /// sets MonauralRight with the left side locked in as bimodal, and any other value sets
        /// MonauralLeft with the right side locked. The device is then disconnected and reconnected
        /// through ConnectToDevice.
        /// </summary>
        private async Task HandleCochlearPairedDevices(IBLEDevice gnDevice, CancellationToken cancelToken)
        {
            _devicesToFind--;
            var hiLeft = _hearingSystemLive.HILeft as HearingInstrument;
            var hiRight = _hearingSystemLive.HIRight as HearingInstrument;
            // Connect device
            var state = await gnDevice.Connect(-1, _mobileDeviceCapabilities.RequiredConnectionMethod == ConnectionMethod.Auto);
            if (state == BLEDeviceState.Connected)
            {
                var services = await gnDevice.DiscoverServices(new List<Guid> { GNConstants.LeaService });
                var liteOneService = services.FirstOrDefault();
                if (liteOneService != null)
                {
                    // CCS
                    var characteristics = await liteOneService.DiscoverCharacteristics(new List<Guid> { Guid.Parse("8D17AC2F-1D54-4742-A49A-EF4B20784EB3") });
                    var side = characteristics.FirstOrDefault();
                    await side.Read();
                    var data = side.Data;
                    if (data != null && data.Length == 1)
                    {
                        if (data[0] == 1)
                        {
                            HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralRight;
                            hiLeft.State = HearingInstrumentState.NotUsed;
                            hiRight.State = HearingInstrumentState.Paired;
                            _persistenceManager.BimodalLockedIn(BimodalSide.Left);
                        }
                        else
                        {
                            HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralLeft;
                            hiLeft.State = HearingInstrumentState.Paired;
                            hiRight.State = HearingInstrumentState.NotUsed;
                            _persistenceManager.BimodalLockedIn(BimodalSide.Right);
                        }
                    }
                    HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.Complete;
                }
            }
            await gnDevice.Disconnect();
            await ConnectToDevice(gnDevice, cancelToken, true);
        }

        #endregion

        #region Disconnect

        public bool OngoingDiscovery()
        {
            // FAST always silent discovery
            return false;
        }

        /// <summary>
        /// Same as EndPoll: cancels the run and disconnects every device, without resetting the
        /// descriptor or the bindings.
        /// </summary>
        public Task DisconnectAsync()
        {
            logger.Trace("ConnectionManager DisconnectAsync");
            return EndPoll();
        }

        /// <summary>
        /// Clears the trusted bond information.
        /// </summary>
        public void ClearTrustedBondInformation()
        {
            logger.Trace("ConnectionManager ClearTrustedBondInformation");
            _deviceStorage.ClearTrustedBondInformation();
        }

        /// <summary>
        /// Null when nothing is stored for the UUID. A missing value makes HandlePlatformState
        /// create a new bond and, in a first poll round, makes StartPoll start a new discovery.
        /// </summary>
        public TrustedBondInformation? GetTrustedBondInformation(Guid uuid)
        {
            return _deviceStorage.GetTrustedBondInformation(uuid);
        }

        /// <summary>
        /// Guid.Parse throws when the instrument's UUID is not a valid GUID. The result is null
        /// when no binding matches, and SingleOrDefault throws when more than one does.
        /// </summary>
        public IHIPlatformBinding GetHIPlatformBindingForHI(IHearingInstrument hearingInstrument)
        {
            var uuid = Guid.Parse(hearingInstrument.UUID);
            return _hiPlatformBindings.SingleOrDefault(e => e.HIPlatform.Device.UUID == uuid);
        }

        public event EventHandler<IBLEDevice> BleDeviceConnectionTimeoutEvent;

        #endregion
        /// <summary>
        /// Raised from ConnectToDevice during discovery when the bounded connect does not end
        /// Connected. ConnectToDevice still keeps waiting for the device afterwards.
        /// </summary>
        protected virtual void OnBleDeviceConnectionTimeout(IBLEDevice device)
        {
            BleDeviceConnectionTimeoutEvent?.Invoke(this, device);
            logger.Debug("OnBleDeviceConnectionTimeout device: {0}", device.UUID);
        }

    }
}
