/*
 * Finds hearing instruments through the BLE manager, connects each device, turns it into a
 * platform through the platform device manager, establishes or creates a trusted bond, and binds
 * the platform to the left or right instrument of the live hearing system. Two entry paths share
 * this pipeline: StartPoll reconnects instruments already known from persistence or from the
 * pairing provider, and TriggerDiscoveryAttempt runs a first-time discovery, either from OS-paired
 * devices or from seeded device ids. Both take _discoverLock and replace _cancelPollSource,
 * cancelling the previous run, so a newer run supersedes an older one. The found, connected,
 * cached and binding collections are shared by these paths and emptied by Reset. Progress,
 * discover state and trusted bond phase are published through events that fire only when the value
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using CyveZo.App.BLE;
using CyveZo.App.BLEExtensions;
using CyveZo.App.Common;
using CyveZo.App.Common.Logging;
using CyveZo.App.HI;
using CyveZo.App.HI.DevInfo;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using CyveZo.App.Model.Extensions;
using CyveZo.App.Model.MobileDevice;
using CyveZo.App.Model.PairingProvider;
using CyveZo.App.Persistence;
using CyveZo.App.Tracing;
using CyveZo.XPlatform.BleIdentifier;
using MobileDeviceConnectionMethod = CyveZo.App.Model.MobileDevice.ConnectionMethod;


namespace CyveZo.App.Model
{
  
    /// <summary>
    /// Drives the discovery, connection and state of a platform, notifying the UI of errors
    /// </summary>
    internal class FastConnectionManager : IConnectionManager
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<FastConnectionManager>();

        private readonly List<Guid> _serviceUuiDs;
        private readonly HearingModel _hearingModel;
        private readonly IBLEManager _bleManager;
        private readonly IPairingProvider _pairingProvider;
        private readonly IHIPlatformDeviceManager _platformDeviceManager;
        private readonly IPersistenceManager _persistenceManager;
        private readonly IConnectionManagerConfiguration _configurationManager;
        private readonly IMobileDeviceCapabilities _mobileDeviceCapabilities;

        // ReSharper disable once TooManyArguments
        public FastConnectionManager(IEnumerable<Guid> serviceUUIDs,
            IPairingProvider pairingProvider,
            IConnectionManagerConfiguration connectionManagerConfiguration,
            IPersistenceManager persistenceManager,
            IHearingModel hearingModel,
            IBLEManager bleManager,
            IHIPlatformDeviceManager hiPlatformDeviceManager,
            IMobileDeviceCapabilities mobileDeviceCapabilities,
            ITracer tracer)
        {
            _pairingProvider = pairingProvider ?? throw new ArgumentNullException(nameof(pairingProvider));
            _configurationManager = connectionManagerConfiguration ?? throw new ArgumentNullException(nameof(connectionManagerConfiguration));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            // The model must be the concrete HearingModel: any other implementation yields null
            // from the cast and raises ArgumentNullException, just as a null argument does.
            _hearingModel = hearingModel as HearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _bleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
            _platformDeviceManager = hiPlatformDeviceManager ?? throw new ArgumentNullException(nameof(hiPlatformDeviceManager));
            _mobileDeviceCapabilities = mobileDeviceCapabilities ?? throw new ArgumentNullException(nameof(mobileDeviceCapabilities));
            _tracer = tracer ?? throw new ArgumentNullException(nameof(tracer));

            // ReSharper disable once TooManyChainedReferences
            _serviceUuiDs = serviceUUIDs.ToList();

            // An empty list falls back to GNService alone, so retrieval and platform connection
            // always have at least one service to match.
            if (!_serviceUuiDs.Any())
            {
                _serviceUuiDs.Add(GNConstants.GNService);
            }
        }

        // ReSharper disable once CognitiveComplexity
        internal async Task Initialize()
        {
            // Must run before any poll or discovery, because it assigns _deviceStorage and
            // _hearingSystemLive, which the other methods dereference without null checks.
            _deviceStorage = DeviceStorage.GetInstance();
            _hearingSystemLive = _hearingModel.LiveHearingSystem as HearingSystem;
            _pairingProvider.OnPairingChanged += PairingProvider_OnPairingChanged;
            _hearingModel.HearingSystemChanged += HearingModel_HearingSystemChanged;

            // Added to force the behavior of GN HIs to the CyveZo App behavior. Without this GN HIs will not be needing the trusted bond
            if (_persistenceManager.ModelVersion() != APP_HI_MODEL_VERSION)
            {
                // Runs once per stored model version: once 2 is written, later starts skip this
                // block. Locked-in mode is switched on only when there is no OS pairing but
                // lock-in UUIDs are stored, so StartPoll then rebuilds the device list from those
                // UUIDs.
                _persistenceManager.ModelVersion(APP_HI_MODEL_VERSION);

                if (_pairingProvider.Configuration == PairingConfiguration.None && _persistenceManager.AnyLockedInInstruments())
                {
                    _persistenceManager.UsesLockedInInstrument(true);
                }
            }

            // Subscribed after the migration; when Bluetooth turns off or loses authorization, the
            // handler resets discover state and ends polling.
            _bleManager.OnStateChanged += BleManager_OnStateChanged;

            // Seeds the demo flag so HearingModel_HearingSystemChanged reacts only to a later flip
            // and not to the current value.
            _lastDemoState = _hearingModel.DemoMode;

            // Only allow the BLE manager to begin preparing if in a state that allows this
            if (_hearingSystemLive.Left.State == HearingInstrumentState.Paired || _hearingSystemLive.Right.State == HearingInstrumentState.Paired)
            {
                // SetDiscoverStates also calls Initialize, so a BLE manager skipped here is
                // initialized on the first discover state change.
                _bleManager.Initialize();
            }
        }

        /// <summary>
        /// see base class
        /// </summary>
        public HearingSystemDescriptor HearingSystemDescriptor { get; } = new HearingSystemDescriptor();

        /// <summary>
        /// Model version compared in Initialize; raising it makes the migration block run once more
        /// on the next start.
        /// </summary>
        private const int APP_HI_MODEL_VERSION = 2;

        /// <summary>
        /// Platforms returned by the platform device manager in ConnectToDevice;
        /// HandlePlatformState checks all of them to decide whether the whole system is connected
        /// or still pairing.
        /// </summary>
        private readonly List<IHIPlatform> _hiPlatformsToBeAttached = new List<IHIPlatform>();
        /// <summary>
        /// One binding per attached device, matched by device UUID; it drives discovery progress,
        /// Enabled propagation and entry-flow bonding.
        /// </summary>
        private readonly List<IHIPlatformBinding> _hiPlatformBindings = new List<IHIPlatformBinding>();
        private readonly List<IBLEDevice> _foundDevices = new List<IBLEDevice>();
        /// <summary>
        /// Every device ConnectToDevice has started on, added before the connect attempt, so Reset
        /// and CleanUpCurrentConnectionState also disconnect devices that are still connecting.
        /// </summary>
        private readonly List<IBLEDevice> _connectedDevices = new List<IBLEDevice>();
        private readonly Stack<IBLEDevice> _devicesToConnect = new Stack<IBLEDevice>();
        /// <summary>
        /// Platform per device, so a repeated ConnectToDevice reuses it instead of asking the
        /// platform device manager again; Reset unsubscribes and disconnects every entry.
        /// </summary>
        private readonly Dictionary<IBLEDevice, IHIPlatform> _cachedPlatforms = new Dictionary<IBLEDevice, IHIPlatform>();
        private HearingSystem _hearingSystemLive;
        private DeviceStorage _deviceStorage;
        private bool _lastDemoState;
        /// <summary>
        /// Set by SuspendConnectionManager; it blocks StartPoll and the Bluetooth-off reset but
        /// does not stop a poll that is already running.
        /// </summary>
        private bool _connectionManagerIsSuspended;
        private double _discoverProgress;
        private ConnectionManagerTrustedBondPhase _trustedBondPhase;
        private bool _enabled = true;
        /// <summary>
        /// Held for the whole of StartPoll and TriggerDiscovery, so at most one of them runs at a
        /// time; waiting for it is cancelled through the new run's token.
        /// </summary>
        private readonly Nito.AsyncEx.AsyncLock _discoverLock = new Nito.AsyncEx.AsyncLock();
        /// <summary>
        /// Token source of the current poll or discovery. Each new run replaces it, and
        /// CancelDiscoveryAttempt and HandleTriggerException set it to null, after which
        /// Platform_OnConnectionStateChanged ignores state changes.
        /// </summary>
        private CancellationTokenSource _cancelPollSource;
        /// <summary>
        /// Expected instrument count: the divisor in GetDiscoveryProgress and the target count for
        /// both poll loops.
        /// </summary>
        private int _devicesToFind;
        /// <summary>
        /// True only while TriggerDiscovery runs. It makes ConnectToDevice use a bounded connect
        /// timeout, and it makes TriggerDiscoveryAttempt cancel and reset before starting over.
        /// </summary>
        private bool _inDiscovery;
        private readonly CyveZo.App.Common.AsyncLock _resetLock = new CyveZo.App.Common.AsyncLock();
        private readonly CyveZo.App.Common.AsyncLock _bondLock = new CyveZo.App.Common.AsyncLock();
        /// <summary>
        /// Set at the start of each TriggerDiscovery and cleared by BondIfRequired, so OS bonding
        /// happens once per entry flow.
        /// </summary>
        private bool _entryFlowBondingRequired;

        public event DiscoverStateChanged DiscoverStateChanged;
        public event DiscoverProgressChanged DiscoverProgressChanged;
        public event TrustedBondPhaseChanged TrustedBondPhaseChanged;
        public event TrustedBondRequired TrustedBondRequired;
        public event TrustedConnectionLost TrustedConnectionLost;
        public event EventHandler<IBLEDevice> BleDeviceConnectionTimeoutEvent;
        public event AuthenticationError AuthenticationError;
        public event BLEDeviceError BLEDeviceError;
        private readonly ITracer _tracer;

        #region Reset

        // ReSharper disable once CognitiveComplexity
        public async Task Reset(bool descriptorState, bool discoverState)
        {
            // Tears down in this order: trusted bond phase, device connections, the BLE manager
            // cache, platform bindings, then platform connections. descriptorState adds a
            // descriptor reset and discoverState adds a discover-state reset.
            Logger.Trace("Reset {0}, {1}", descriptorState, discoverState);

            // Snapshots are taken before the collections are cleared, so the loops below work on
            // copies while any handler fired during disconnect already sees empty collections.
            var connectedDevices = _connectedDevices.ToArray();
            var hiPlatformBindings = _hiPlatformBindings.ToArray();
            var cachedDevicePlatformPairs = _cachedPlatforms.ToArray();

            // The phase goes to None first, raising TrustedBondPhaseChanged once before the
            // teardown starts.
            TrustedBondPhase = ConnectionManagerTrustedBondPhase.None;

            _connectedDevices.Clear();
            _hiPlatformsToBeAttached.Clear();
            _hiPlatformBindings.Clear();
            _cachedPlatforms.Clear();

            var disconnectTasks = new List<Task>();

            foreach (var device in connectedDevices)
            {
                try
                {
                    // Reconnect is switched off before Disconnect so the device stays
                    // disconnected. A synchronous throw from one device is logged, and the
                    // remaining devices are still disconnected.
                    device.ReconnectOnDisconnect = false;
                    disconnectTasks.Add(device.Disconnect());
                }
                catch (Exception e)
                {
                    Logger.Debug("Caught exception while adding tasks {0}", e);
                }
            }

            // All disconnects are awaited together; if one of them faults, its exception
            // propagates from here.
            await Task.WhenAll(disconnectTasks);

            _bleManager.ClearCachedDevices();

            foreach (var binding in hiPlatformBindings)
            {
                try
                {
                    // descriptorState is passed on to the binding's detach as well as controlling
                    // the descriptor reset below.
                    binding.DetachHearingInstrumentFromHIPlatform(descriptorState);
                }
                catch (Exception e)
                {
                    Logger.Debug("Caught exception while DetachHearingInstrumentFromHIPlatform {0}", e);
                }

                // Unsubscribed even when the detach threw, which undoes the subscription made in
                // AttachPlatformToSystem.
                binding.HearingInstrument.ConnectionProgressChanged -= HearingInstrument_ConnectionProgressChanged;
            }

            foreach (var cachedDevicePlatformPair in cachedDevicePlatformPairs)
            {
                try
                {
                    // Removes the three handlers that ConnectToDevice and AttachPlatformToSystem
                    // added, then disconnects the platform through the platform device manager.
                    cachedDevicePlatformPair.Value.OnConnectionStateChanged -= Platform_OnConnectionStateChanged;
                    cachedDevicePlatformPair.Value.OnLostTrustedConnection -= Platform_OnLostTrustedConnection;
                    cachedDevicePlatformPair.Value.Device.OnDeviceBondStateChanged -= Device_OnDeviceBondStateChanged;

                    _platformDeviceManager.Disconnect(cachedDevicePlatformPair.Value);
                }
                catch (Exception e)
                {
                    Logger.Debug("Caught exception while DetachHearingInstrumentFromHIPlatform {0}", e);
                }
            }

            // A descriptor reset returns configuration, bond method and bond requirement to their
            // defaults, clears the bimodal side, and flushes the settings so the cleared side is
            // persisted.
            if (descriptorState)
            {
                HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.None;
                HearingSystemDescriptor.TrustedBondMethod = HIPlatformTrustedBondMethod.None;
                HearingSystemDescriptor.TrustedBondRequired = false;
                _persistenceManager.BimodalLockedIn(BimodalSide.None);
                _persistenceManager.FlushUserSettings();
            }

            // A discover reset sets the state back to Undecided/NotIdle and the progress to zero;
            // SetDiscoverStates replaces NotIdle with FailedBluetoothOff when the radio is not
            // powered on.
            if (discoverState)
            {
                await SetDiscoverStates(ConnectionManagerDiscoverState.Undecided, ConnectionManagerDiscoverIdleStatus.NotIdle);
                DiscoverProgress = 0.0;
            }

            Logger.Trace("Reset Done");
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Reacts only when DemoMode flips: entering demo mode ends polling and leaving it starts a
        /// new poll. Other hearing system changes are ignored.
        /// </summary>
        private void HearingModel_HearingSystemChanged(object sender, HearingSystemChangedEventArgs e)
        {
            if (_lastDemoState == _hearingModel.DemoMode)
            {
                return;
            }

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

        /// <summary>
        /// A pairing change forces ForgetSystem, but only once the entry flow has completed; during
        /// the entry flow the change is ignored here.
        /// </summary>
        private void PairingProvider_OnPairingChanged(object sender, EventArgs e)
        {
            if (_persistenceManager.EntryFlowCompleted())
            {
                ForgetSystem(true);
            }
        }

        /// <summary>
        /// On Bluetooth off or unauthorized, unless suspended, the discover state is reset with the
        /// descriptor kept, and polling ends, which disconnects all devices.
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
        /// Builds the device list for locked-in mode from the persisted UUIDs, with the expected
        /// count also taken from persistence. A false result tells StartPoll that no side is locked
        /// in, and StartPoll then reports Undecided/OkCompleteSystem.
        /// </summary>
        private bool FillFoundDevicesList()
        {
            _foundDevices.Clear();

            _devicesToFind = _persistenceManager.LockedInInstruments();

            AddBLEDeviceToFoundDevicesList(_hearingSystemLive.Left);
            AddBLEDeviceToFoundDevicesList(_hearingSystemLive.Right);

            return _foundDevices.Count > 0;
        }

        private void AddBLEDeviceToFoundDevicesList(IHearingInstrument instrument)
        {
            // A side with a stored UUID gets a device, a starting progress of 0.01 and a state
            // derived from the device's BLE state; a side without one is marked NotUsed.
            // Guid.Parse throws FormatException on a malformed stored value.
            var hearingInstrument = instrument as HearingInstrument;
            var uuid = instrument.Side == HearingInstrumentSide.Left
                ? _persistenceManager.LockInLeftInstrument()
                : _persistenceManager.LockInRightInstrument();

            if (!string.IsNullOrEmpty(uuid))
            {
                var iBLEDevice = _bleManager.CreateDevice(Guid.Parse(uuid));

                _foundDevices.Add(iBLEDevice);
                hearingInstrument.ConnectingProgress = 0.01;
                hearingInstrument.State = iBLEDevice.State.HIState();
            }
            else
            {
                hearingInstrument.State = HearingInstrumentState.NotUsed;
            }
        }

        #endregion

        #region Start Poll and End Poll

        public void SuspendConnectionManager()
        {
            Logger.Trace("ConnectionManager Suspended");

            // Only sets the flag; a poll that is already running keeps running.
            _connectionManagerIsSuspended = true;
        }

        public void ResumeConnectionManager(bool startPoll = true)
        {
            Logger.Trace("ConnectionManager Resume");

            // Clears the suspend flag and, unless startPoll is false, starts polling right away.
            _connectionManagerIsSuspended = false;

            if (startPoll)
            {
                StartPoll();
            }
        }

        public async void StartPoll()
        {
            // Nothing to do while suspended, in demo mode, with no lock-in UUIDs persisted, or
            // with Bluetooth off or unauthorized.
            if (_connectionManagerIsSuspended || _hearingModel.DemoMode || !_persistenceManager.AnyLockedInInstruments() || _bleManager.State.IsOffOrUnauthorized())
            {
                return;
            }

            try
            {
                // With devices already connected, a new poll starts only if at least one
                // instrument is still in Paired state; otherwise the current connections are kept.
                if (_connectedDevices.Count > 0 && _hearingSystemLive.Left.State != HearingInstrumentState.Paired && _hearingSystemLive.Right.State != HearingInstrumentState.Paired)
                {
                    return;
                }

                // The new source is installed before the old one is cancelled, so the superseded
                // run stops and releases _discoverLock while this run waits on the lock with its
                // own token.
                var previousCancellation = _cancelPollSource;
                _cancelPollSource = new CancellationTokenSource();
                previousCancellation?.Cancel();
                using (await _discoverLock.LockAsync(_cancelPollSource.Token))
                {
                    Logger.Trace(">>>>> StartPoll");

                    // Without locked-in mode, the system shape comes from the pairing provider and
                    // instruments are found by polling retrieved devices. With it, the devices
                    // come from the persisted lock-in UUIDs below.
                    if (!_persistenceManager.UsesLockedInInstrument())
                    {
                        AdjustSystemBasedOnPairingProvider();

                        try
                        {
                            await PollForConnectedInstruments(_cancelPollSource.Token);
                        }
                        catch (DiscoverNewHearingSystemException)
                        {
                            // A retrieved device without trusted bond information signals a new
                            // system. After the entry flow the whole system is forgotten; during
                            // the entry flow only the live configuration is cleared.
                            if(_persistenceManager.EntryFlowCompleted())
                            {
                                ForgetSystem();
                            }
                            else
                            {
                                _hearingModel.LiveHearingSystem.ForgetHearingSystemConfiguration();
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Warn(e, "Caught unexpected exception");
                        }

                        return;
                    }

                    if (!FillFoundDevicesList())
                    {
                        await SetDiscoverStates(ConnectionManagerDiscoverState.Undecided, ConnectionManagerDiscoverIdleStatus.OkCompleteSystem);
                        return;
                    }

                    var platformsToConnect = new List<Task>();

                    try
                    {
                        // Update state to handle forgetting the device
                        _foundDevices.ForEach(ForgetSystemIfBondingIsLost);
                        // Every found device connects in parallel with runHandler true, so each
                        // platform goes through HandlePlatformState as soon as it is obtained. A
                        // failure is logged only after all the tasks have finished.
                        platformsToConnect.AddRange(_foundDevices.Select(i => ConnectToDevice(i, _cancelPollSource.Token, true)));
                        await Task.WhenAll(platformsToConnect);
                    }
                    catch (Exception e)
                    {
                        Logger.Debug("Caught exception while connecting {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Trace(e, "Caught all in StartPoll");
            }
            finally
            {
                Logger.Trace("<<<<< StartPoll");
            }
        }

        /// <summary>
        /// Cancels the current run and disconnects all connected devices. A synchronous exception
        /// yields an already completed task, so callers can always await the result.
        /// </summary>
        private Task EndPoll()
        {
            try
            {
                CancelDiscoveryAttempt();
                return CleanUpCurrentConnectionState();
            }
            catch
            {
                return Task.FromResult<object>(null);
            }
        }

        #endregion

        #region Polling

        private void CalculateDevicesToFind()
        {
            // Expected count from the pairing configuration, one fewer when a bimodal side is
            // locked in; for example, a count of 2 becomes 1. A count of 0 is left as it is.
            _devicesToFind = _pairingProvider.Configuration.DeviceCount();

            if (_devicesToFind == 0)
            {
                return;
            }

            if (_persistenceManager.BimodalLockedIn() != BimodalSide.None)
            {
                _devicesToFind--;
            }
        }

        // ReSharper disable once CognitiveComplexity
        // ReSharper disable once CyclomaticComplexity
        private async Task PollForConnectedInstruments(CancellationToken cancellation)
        {
            // Reconnect path for OS-paired instruments. Retrieved devices are collected each round
            // and, after the entry flow, connected as soon as they appear; during the entry flow
            // they are connected together once enough have been found.
            Logger.Trace("PollForConnectedInstruments");

            // With no OS pairing there is nothing to retrieve, so the poll returns at once.
            if (_pairingProvider.Configuration == PairingConfiguration.None)
            {
                return;
            }

            // Each poll starts from empty device lists.
            _devicesToConnect.Clear();
            _foundDevices.Clear();
            _connectedDevices.Clear();

            // During the entry flow, devices are only collected here and are connected afterwards
            // in ConnectPlatformsAndHandlePlatformState; after the entry flow, each newly
            // retrieved device is connected immediately.
            var isInPairingFlow = !_persistenceManager.EntryFlowCompleted();

            CalculateDevicesToFind();
            Logger.Trace("Devices to find {0}", _devicesToFind);

            // The delay grows fivefold per round up to 500 ms: 10, 50, 250, 500, 500 ms. The value
            // 10 also marks the first round, which is the only round that checks bond information.
            var DelayBeforeNextPoll = 10;

            // Local helper: a device that disconnects while connecting is removed from both lists,
            // so a later round can pick it up again as new.
            async Task ConnectFoundDevice(IBLEDevice device, CancellationToken cancellationToken, bool runHandler)
            {
                Logger.Trace("Found Device {0}", device.UUID);

                try
                {
                    await ConnectToDevice(device, cancellationToken, runHandler);
                }
                catch (BLEDeviceDisconnectedException e)
                {
                    Logger.Error(e, "HIs Disconnected during Connection");
                    _connectedDevices.Remove(device);
                    _foundDevices.Remove(device);
                }
            }

            while (!cancellation.IsCancellationRequested)
            {
                var pairedList = await _bleManager.RetrieveDevices(_serviceUuiDs);

                // Checked again after the await, because cancellation may arrive while devices are
                // being retrieved.
                if (cancellation.IsCancellationRequested)
                {
                    return;
                }

                if (DelayBeforeNextPoll == 10)
                {
                    // Only in the first round: any retrieved device without stored trusted bond
                    // information aborts the poll with DiscoverNewHearingSystemException, which
                    // StartPoll handles.
                    if (pairedList.Any(d => !GetTrustedBondInformation(d.UUID).HasValue))
                    {
                        throw new DiscoverNewHearingSystemException();
                    }
                }

                // Only devices not seen in an earlier round are added and connected, judged by the
                // device type's equality.
                var found = pairedList.Where(device => !_foundDevices.Contains(device)).ToList();

                _foundDevices.AddRange(found);

                if (!isInPairingFlow)
                {
                    // We are not in the pairing flow, so we should connect as soon as we can
                    await Task.WhenAll(found.Select(device => ConnectFoundDevice(device, cancellation, true)));
                }

                // In the entry flow, finding enough devices ends the loop; otherwise, connecting
                // enough devices does. For example, with 2 expected and one side connected,
                // polling continues at intervals of up to 500 ms until the other side arrives or
                // the token is cancelled.
                if ((isInPairingFlow && _foundDevices.Count >= _devicesToFind) || _connectedDevices.Count >= _devicesToFind)
                {
                    break;
                }

                Logger.Trace("Still polling for {0} devices", _devicesToFind - _connectedDevices.Count);

                // A cancellation during the delay throws TaskCanceledException out of the method
                // instead of leaving the loop normally.
                await Task.Delay(DelayBeforeNextPoll, cancellation);
                DelayBeforeNextPoll = Math.Min(500, 5 * DelayBeforeNextPoll);
            }

            Logger.Trace("Poll completed");

            if (isInPairingFlow)
            {
                await ConnectPlatformsAndHandlePlatformState(cancellation);
            }
        }

        /// <summary>
        /// Connects the found devices one after another without the state handler, then runs
        /// HandlePlatformState for all platforms in parallel with check true, which turns on the OS
        /// pairing check in ValidateInstrument.
        /// </summary>
        private async Task ConnectPlatformsAndHandlePlatformState(CancellationToken cancellationToken)
        {
            var platforms = new List<IHIPlatform>();

            foreach (var device in _foundDevices)
            {
                platforms.Add(await ConnectToDevice(device, cancellationToken, runHandler: false));
            }

            await Task.WhenAll(platforms.Select(async platform =>
            {
                await HandlePlatformState(platform, platform.State, true, cancellationToken);
            }));
        }

        /// <summary>
        /// Sums each bound instrument's ConnectingProgress divided by the expected count; for
        /// example, two instruments at 0.5 and 1.0 with two expected give 0.75. With zero expected,
        /// the division yields infinity or NaN, and the DiscoverProgress setter ignores both.
        /// </summary>
        private double GetDiscoveryProgress()
        {
            return _hiPlatformBindings.Where(hi => hi.HearingInstrument != null).Sum(hi => hi.HearingInstrument.ConnectingProgress / _devicesToFind);
        }

        /// <summary>
        /// Once the sum reaches 1, unbonded platforms hold back 0.05 each and the system is
        /// declared Idle/OkCompleteSystem. When entry-flow bonding is pending, SetDiscoverStates
        /// then bonds them and restores the steps. With two unbonded devices: 1.0 becomes 0.9, the
        /// second bond adds 0.05 and the final step another 0.05, ending at 1.0.
        /// </summary>
        private void HearingInstrument_ConnectionProgressChanged(IHearingInstrument instrument)
        {
            var discoverProgress = GetDiscoveryProgress();
            var numBonding = _hiPlatformBindings.Count(p => p.HIPlatform.Device.BondedState == BLEBondState.None);

            if (discoverProgress >= 1 && numBonding > 0)
            {
                DiscoverProgress = discoverProgress - (numBonding * 0.05);
                SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.OkCompleteSystem);
            }
            else
            {
                DiscoverProgress = discoverProgress;

                if (DiscoverProgress >= 1)
                {
                    SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.OkCompleteSystem);
                }
            }
        }

        #endregion

        #region Device handling

        /// <summary>
        /// Binds a connected platform to the instrument on the side the platform reports, creating
        /// a binding on first attach and reusing it afterwards.
        /// </summary>
        private async Task AttachPlatformToSystem(IHIPlatform platform)
        {
            _tracer.CreateAndStart("AttachPlatformToSystem", true);

            _tracer.Log("AttachPlatformToSystem", $"FastConnectionManager.{nameof(AttachPlatformToSystem)}");

            Logger.Trace("FastConnectionManager " + nameof(AttachPlatformToSystem));

            // The side is read from the instrument itself, and the device UUID is persisted as the
            // left or right lock-in to match; a later StartPoll in locked-in mode uses these
            // values.
            var HiSide = await platform.Get<GNLeftRight>();

            await HiSide.Read();

            if (HiSide.IsLeftSide)
            {
                _persistenceManager.LockInLeftInstrument(platform.Device.UUID.ToString());
            }
            else
            {
                _persistenceManager.LockInRightInstrument(platform.Device.UUID.ToString());
            }

            // From here on, bond changes of this device go through ForgetSystemIfBondingIsLost.
            platform.Device.OnDeviceBondStateChanged += Device_OnDeviceBondStateChanged;

            Logger.Trace("{0} attaching to system", platform.Device.UUID);

            var hearingInstrument = (HiSide.IsLeftSide ? _hearingModel.LiveHearingSystem.Left : _hearingModel.LiveHearingSystem.Right) as HearingInstrument;
            // An existing binding for the same device UUID is attached again instead of creating a
            // second one; SingleOrDefault throws if two bindings share a UUID.
            var platformFastBinding = _hiPlatformBindings.SingleOrDefault(e => e.HIPlatform.Device.UUID == platform.Device.UUID) as HIPlatformFastBinding;

            if (platformFastBinding == null)
            {
                var newHiPlatformBinding = new HIPlatformFastBinding();

                DiscoverProgress = GetDiscoveryProgress();
                // The progress handler is subscribed only for a new binding; Reset removes it when
                // it detaches the binding.
                hearingInstrument.ConnectionProgressChanged += HearingInstrument_ConnectionProgressChanged;
                try
                {
                    Logger.Trace("Attaching {0}", platform.Device.UUID);

                    _hiPlatformBindings.Add(newHiPlatformBinding);
                    HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.Complete;
                    HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.Supported;

                    await newHiPlatformBinding.AttachHearingInstrumentToHIPlatform(hearingInstrument, platform, true, GetTrustedBondInformation(platform.Device.UUID));
                }
                catch (DiscoveryAbortedProductInformationException exception)
                {
                    // Product information that aborts discovery marks the system unsupported;
                    // TerminateDiscovery then throws TerminateDiscoveryException, so the rest of
                    // this method does not run.
                    Logger.Warn(exception, "{0} DiscoveryAbortedProductInformationException", platform.Device.UUID);
                    HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.NotSupported;
                    TerminateDiscovery(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedUnsupportedHIs);
                }
            }
            else
            {
                DiscoverProgress = GetDiscoveryProgress();
                await platformFastBinding.AttachHearingInstrumentToHIPlatform(hearingInstrument, platform, true,
                    GetTrustedBondInformation(platform.Device.UUID));
            }

            Logger.Trace("{0} Binding is attached", platform.Device.UUID);

            // Instruments below P6 get a stored trusted bond entry built from 0 and an empty
            // array, so GetTrustedBondInformation returns a value for them and a later poll does
            // not treat them as a new system.
            if (platform.InterfaceType < HIInterfaceType.P6)
            {
                _deviceStorage.SaveTrustedBondInformation(platform.Device, new TrustedBondInformation(0, new byte[0]));
            }

            _tracer.Finish("AttachPlatformToSystem");
        }

        private void Device_OnDeviceBondStateChanged(IBLEDevice device)
        {
            ForgetSystemIfBondingIsLost(device);
        }

        /// <summary>
        /// Compares the persisted bond state with the device's current one. Only None and Bonded
        /// are persisted, so intermediate states leave the last stable value in place. A change
        /// from Bonded to None forces ForgetSystem.
        /// </summary>
        private void ForgetSystemIfBondingIsLost(IBLEDevice device)
        {
            var oldBondState = _persistenceManager.GetDeviceBondState(device);
            var newBondState = device.BondedState;

            if (oldBondState == newBondState)
            {
                return;
            }

            if (newBondState == BLEBondState.None || newBondState == BLEBondState.Bonded)
            {
                _persistenceManager.SetDeviceBondState(newBondState, device.UUID);
            }

            if (oldBondState == BLEBondState.Bonded && newBondState == BLEBondState.None)
            {
                // New Bond State is none, we should forget pairing
                ForgetSystem(true);
            }
        }

        public async void ForgetSystem(bool force = false)
        {
            // Serialized by _resetLock. Unless forced, it runs only after the entry flow has
            // completed. The full reset comes first; then the lock-ins, trusted bonds, entry-flow
            // flag, live configuration and the named user setting are cleared.
            var @lock = await _resetLock.LockAsync();
            using (@lock)
            {
                if (!force && !_persistenceManager.EntryFlowCompleted())
                {
                    return;
                }

                Logger.Trace("Stop device bond state changed");

                await Reset(true, true);
                _persistenceManager.ClearLockInInstruments();
                _deviceStorage.ClearTrustedBondInformation();
                _persistenceManager.EntryFlowCompleted(false);
                _hearingModel.LiveHearingSystem.ForgetHearingSystemConfiguration();
                _persistenceManager.DeleteUserSetting("mfi2.negotiated");
            }
        }

        private static async Task<ProductInformation> GetProductInformationFromP4P5(IHIPlatform platform)
        {
            // For P4 and P5, the product name is the string decoded from the product ID property's
            // bytes.
            var deviceName = await platform.Get<GNDevInfoProductID>();

            await deviceName.Read();

            return new ProductInformation(StringProperty.GetStringFromBytes(deviceName.Data));
        }

        private static async Task<ProductInformation> GetProductInformationFromP6AndD(IHIPlatform platform)
        {
            // Both properties are read in one Read call. Byte 0 of the brand property selects the
            // brand and byte 1 the device configuration; values outside the enums fall back to
            // Unknown and None.
            var brandIdProperty = await platform.Get<GNDevInfoBrandID>();
            var deviceId = await platform.Get<GNDevInfoDeviceID>();
            await platform.Read(new IHIProperty[] {brandIdProperty, deviceId});

            var brandByte = brandIdProperty.Data[0];
            var deviceConfigByte = brandIdProperty.Data[1];

            var brand = Brand.Unknown;

            if (Enum.IsDefined(typeof(Brand), brandByte))
            {
                brand = (Brand) Enum.ToObject(typeof(Brand), brandByte);
            }

            var devConfig = DeviceConfiguration.None;

            if (Enum.IsDefined(typeof(DeviceConfiguration), deviceConfigByte))
            {
                devConfig = (DeviceConfiguration) Enum.ToObject(typeof(DeviceConfiguration), deviceConfigByte);
            }

            // Builds a BLE identifier from the device id and brand, with the configuration byte as
            // calibration power level, and uses its formatted name as the product information.
            var bleId = new BleIdentifier((int) deviceId.GetDevInfoDeviceID(), brand)
            {
                CalibrationPowerlevel = devConfig
            };


            return new ProductInformation(bleId.ToDeviceNameWithBrandAndVersionInfo());
        }

        private static Task<ProductInformation> GetProductInformation(IHIPlatform platform)
        {
            // P6 and every interface type ordered after it take the brand and device-id path;
            // earlier types read the product ID string.
            if (platform.InterfaceType >= HIInterfaceType.P6)
            {
                return GetProductInformationFromP6AndD(platform);
            }

            return GetProductInformationFromP4P5(platform);
        }

        private async Task CheckBrand(IHIPlatform platform)
        {
            // Sets the supported status from the checker data, or only logs a BLE error while
            // reading product information. In either case it ends in TerminateDiscovery, which
            // throws.
            try
            {
                HearingSystemSupportedStatus supportedStatus;

                if (HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.IsNativeBrandHIsSupported)
                {
                    if (HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.ProductInformationBrand != default)
                    {
                        var productInformation = await GetProductInformation(platform);

                        supportedStatus = productInformation.Brand == HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.ProductInformationBrand
                            ? HearingSystemSupportedStatus.NotSupported
                            : HearingSystemSupportedStatus.OnlySupportedByOtherApp;
                    }
                    else
                    {
                        supportedStatus = HearingSystemSupportedStatus.OnlySupportedByOtherApp;
                    }
                }
                else
                {
                    supportedStatus = HearingSystemSupportedStatus.NotSupported;
                }

                HearingSystemDescriptor.HearingSystemSupportedStatus = supportedStatus;
            }
            catch (BLEDeviceException e)
            {
                Logger.Warn(e, "Failed getting product information");
            }
            
            TerminateDiscovery(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedUnsupportedHIs);
        }

        private async Task CheckIfInstrumentPlatformAreSupported(IHIPlatform platform)
        {
            // Checks the detected platform against the platforms listed in the checker data. An
            // unlisted platform goes to CheckBrand, which ends discovery, when its interface type
            // is above P6 or it is already connected.
            var flexProperties = HearingInstrumentCheckerJSON.HearingInstrumentCheckerData;

            var productInformationPlatforms = flexProperties.ProductInformationPlatform;
            var currentDetectedPlatform = platform.InterfaceType.ToProductInformationPlatform();

            if (productInformationPlatforms.All(e => e != currentDetectedPlatform))
            {
                if (platform.InterfaceType > HIInterfaceType.P6 || platform.State == HIPlatformConnectionState.Connected)
                {
                    await CheckBrand(platform);
                }
            }

            // Suggested app
            if (flexProperties.SuggestedAppSupportedHIs.Any() && !_persistenceManager.SuggestedAppRejected())
            {
                // Runs only when suggested-app models are configured and the suggestion has not
                // been rejected. The model number is read and compared without regard to case; a
                // match marks the system for the suggested app and ends discovery.
                var devInfoModelNumber = await platform.Get<DevInfoModelNumber>();

                await platform.Read(new IHIProperty[] {devInfoModelNumber});

                var modelNumber = devInfoModelNumber.GetModelNumber();

                Logger.Info("HIs model supported by alternative app: " + modelNumber);

                if (modelNumber != null && flexProperties.SuggestedAppSupportedHIs.Any(x => string.Equals(x, modelNumber, StringComparison.OrdinalIgnoreCase)))
                {
                    HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.SupportedBySuggestedApp;
                    TerminateDiscovery(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedUnsupportedHIs);
                }
            }
        }

        private void TerminateDiscovery(ConnectionManagerDiscoverState state, ConnectionManagerDiscoverIdleStatus idle)
        {
            // Resets the descriptor but not the discover state, sets the given state, clears the
            // entry-flow flag, lock-ins and trusted bonds, and marks every instrument NotUsed. It
            // always throws TerminateDiscoveryException, which the TriggerDiscovery paths catch.
            Reset(true, false);
            SetDiscoverStates(state, idle);
            _persistenceManager.EntryFlowCompleted(false);
            _persistenceManager.ClearLockInInstruments();
            _deviceStorage.ClearTrustedBondInformation();

            foreach (var instrument in _hearingSystemLive.Instruments)
            {
                ((HearingInstrument) instrument).State = HearingInstrumentState.NotUsed;
            }

            throw new TerminateDiscoveryException("No instruments paired");
        }

        // ReSharper disable once CognitiveComplexity
        private async Task CheckIfShouldBePairedInOS(IBLEDevice device)
        {
            // Applies only when paired devices are used for discovery and the pairing provider
            // reports no configuration.
            if (!_configurationManager.UsePairedDevicesForDiscovery || _pairingProvider.Configuration != PairingConfiguration.None)
            {
                return;
            }
            
            var servicesToCheckFor = new List<Guid>
            {
                GNConstants.LeaService
            };

            // If the device offers the LeaService UUID, discovery ends with both sides missing and
            // FailedNoPairedHIs; a device without that service passes the check.
            var connectedServices = await device.DiscoverServices(servicesToCheckFor);

            if (connectedServices.Count == 0)
            {
                return;
            }

            HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;
            TerminateDiscovery(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedNoPairedHIs);
        }

        /// <summary>
        /// Connects one device, obtains its platform or reuses the cached one, and optionally runs
        /// the state handler. Every poll and discovery path connects devices through this method.
        /// </summary>
        private async Task<IHIPlatform> ConnectToDevice(IBLEDevice device, CancellationToken cancellation, bool runHandler)
        {
            _tracer.CreateAndStart("ConnectToDevice", true);

            _tracer.Log("ConnectToDevice", $"FastConnectionManager.{nameof(ConnectToDevice)}");

            Logger.Trace("FastConnectionManager " + nameof(ConnectToDevice));

            // Recorded before connecting, so teardown disconnects the device even if the connect
            // never completes.
            _connectedDevices.Add(device);

            // During TriggerDiscovery the connect is limited to 10 seconds, and service discovery
            // is skipped for OS-bonded devices. A result other than Connected raises
            // BleDeviceConnectionTimeoutEvent, but the method still waits below. Outside discovery
            // the timeout is -1, and service discovery is skipped when the mobile device requires
            // the Auto connection method.
            if (_inDiscovery)
            {
                var skipServiceDiscovery = device.BondedState == BLEBondState.Bonded;

                if (await device.Connect(connectTimeOutMs: 10000, skipServicesDiscovery: skipServiceDiscovery, cancellation: cancellation) != BLEDeviceState.Connected)
                {
                    OnBleDeviceConnectionTimeout(device);
                }
            }
            else
            {
                await device.Connect(
                    connectTimeOutMs: -1,
                    cancellation: cancellation,
                    skipServicesDiscovery: _mobileDeviceCapabilities.RequiredConnectionMethod == MobileDeviceConnectionMethod.Auto);
            }

            Logger.Trace("{0} Connecting", device.UUID);
           
            // Checks every 2 seconds until the device reports Connected; cancellation during the
            // delay throws TaskCanceledException.
            while (!cancellation.IsCancellationRequested && device.State != BLEDeviceState.Connected)
            {
                Logger.Trace("{0} waiting for connect", device.UUID);
                await Task.Delay(2000, cancellation);
            }

            Logger.Trace("{0} Connected", device.UUID);

            // A platform already cached for this device skips the loop. Otherwise the platform
            // connection is retried after the post-connect delay until it succeeds or the token is
            // cancelled.
            _cachedPlatforms.TryGetValue(device, out IHIPlatform cachedPlatform);
            while (!cancellation.IsCancellationRequested && cachedPlatform == null)
            {
                // ReSharper disable once LogicAlwaysTrue
                if (GNConstants.PostConnectDelayInMs > 0)
                {
                    // Wait before attempting the servicediscovery
                    Logger.Trace("{0} Delaying MTU request", device.UUID);
                    await Task.Delay(GNConstants.PostConnectDelayInMs, cancellation);
                }

                if (cancellation.IsCancellationRequested)
                {
                    break;
                }

                // A null platform without cancellation throws BLEDeviceDisconnectedException,
                // which the poll helper catches to drop the device.
                cachedPlatform = await _platformDeviceManager.Connect(device, _serviceUuiDs);
                Logger.Trace("{0} Got platform {1} CancellationToken {2} RunHandler {3}", device.UUID, cachedPlatform != null, cancellation.IsCancellationRequested, runHandler);

                if (cachedPlatform != null && !cancellation.IsCancellationRequested)
                {
                    Logger.Trace("{0} Got platform {1}", device.UUID, cachedPlatform.InterfaceType);

                    // A new platform is tracked for the all-connected checks, gets the state and
                    // trusted-connection handlers, and is cached; Reset undoes all three.
                    _hiPlatformsToBeAttached.Add(cachedPlatform);
                    cachedPlatform.OnConnectionStateChanged += Platform_OnConnectionStateChanged;
                    cachedPlatform.OnLostTrustedConnection += Platform_OnLostTrustedConnection;
                    _cachedPlatforms.Add(device, cachedPlatform);
                }
                else if (!cancellation.IsCancellationRequested)
                {
                    throw new BLEDeviceDisconnectedException(device);
                }
            }

            // The state handler runs once here with the platform's current state, and later
            // changes arrive through Platform_OnConnectionStateChanged. The result is null if
            // cancellation came before a platform was obtained.
            if (!cancellation.IsCancellationRequested && runHandler && cachedPlatform != null)
            {
                await HandlePlatformState(cachedPlatform, cachedPlatform.State, false, cancellation);
            }

            _tracer.Finish("ConnectToDevice");
            return cachedPlatform;
        }

        private async void Platform_OnLostTrustedConnection(IHIPlatform platform)
        {
            // Losing a trusted connection ends polling and disconnects the devices before
            // listeners are notified.
            await EndPoll();
            TrustedConnectionLost?.Invoke();
        }

        private void Platform_OnConnectionStateChanged(IHIPlatform platform, HIPlatformConnectionState state)
        {
            // State changes that arrive after CancelDiscoveryAttempt has cleared the source are
            // ignored; otherwise the handler runs with the current run's token and check false.
            if (_cancelPollSource == null)
            {
                return;
            }

            try
            {
                HandlePlatformState(platform, state, false, _cancelPollSource.Token);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "{0} Unhandled exception in connection state changed: {1}", platform.Device.UUID, state);
            }
        }

        #endregion

        #region Platform state handling

        private async Task<bool> EstablishTrustedBond(IHIPlatform platform, CancellationToken cancellationToken)
        {
            // Returns false when no bond information is stored or the instrument rejects the
            // shared index, which tells HandlePlatformState to create a new bond. Auth and write
            // errors are reported through events and the attempt repeats; cancellation ends the
            // loop and returns true, so a cancelled run creates no new bond.
            var trustedBondInformation = GetTrustedBondInformation(platform.Device.UUID);

            if (!trustedBondInformation.HasValue)
            {
                return false;
            }

            var establishTrustedBondIsComplete = false;

            while (!establishTrustedBondIsComplete)
            {
                try
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        establishTrustedBondIsComplete = true;
                        break;
                    }

                    await platform.EstablishTrustedBond(trustedBondInformation.Value);
                    return true;
                }
                catch (SharedIndexNotSupportedException ex)
                {
                    Logger.Debug("SharedIndexNotSupportedException: {0}", ex);
                    return false;
                }
                catch (AuthException exception)
                {
                    Logger.Debug("AuthException: {0}", exception);
                    AuthenticationError?.Invoke(exception);
                }
                catch (BLEDeviceWriteException exception)
                {
                    Logger.Debug("BLEDeviceWriteException: {0}", exception);
                    BLEDeviceError?.Invoke(exception);
                }
            }

            return true;
        }

        /// <summary>
        /// Asks the OS to bond the device up to 3 times, since the pre-decremented counter passes
        /// the check at 2, 1 and 0, and waits 400 ms after each failed attempt. An already bonded
        /// device or a cancelled token gets no attempt.
        /// </summary>
        private static async Task BondAutomatically(IHIPlatform platform, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var device = platform.Device;

            if (cancellationToken.IsCancellationRequested)
            {
                Logger.Trace("{0} Cancelling before bonding", device.UUID);
            }

            Logger.Trace("{0} streaming supported need bond", platform.Device.UUID);

            var retryCount = 3;

            while (!cancellationToken.IsCancellationRequested && device.BondedState != BLEBondState.Bonded && --retryCount >= 0)
            {
                Logger.Trace("{0} will not bond", device.UUID);

                await device.CreateBond();

                if (device.BondedState == BLEBondState.Bonded)
                {
                    Logger.Trace("{0}  bond succeeded", device.UUID);
                }
                else
                {
                    Logger.Warn("{0} bond failed", device.UUID);

                    if (!cancellationToken.IsCancellationRequested)
                    {
                        await Task.Delay(400, cancellationToken);
                    }
                }
            }
        }
        
        private async Task CreateTrustedBond(IHIPlatform platform, CancellationToken cancellationToken)
        {
            // The run's token source is captured at entry, so the loop keeps following this run
            // even after _cancelPollSource is replaced.
            var cancelPollSource = _cancelPollSource;
            var bleIdentifier = await platform.GetBleIdentifier();

            // Before bonding, the descriptor is filled from the BLE identifier, with defaults when
            // the identifier is null, and listeners are told that a trusted bond is required.
            HearingSystemDescriptor.TrustedBondRequired = true;
            HearingSystemDescriptor.IsRechargeableSupported = bleIdentifier?.BatterySize.IsRechargeableBattery() ?? false;
            HearingSystemDescriptor.FormFactor = bleIdentifier?.FormFactor;
            HearingSystemDescriptor.TrustedBondMethod = HIPlatformTrustedBondMethod.Boot;

            TrustedBondPhase = ConnectionManagerTrustedBondPhase.NotTrustedConnected;
            TrustedBondRequired?.Invoke();

            // One counter is shared by not-accepted, auth and BLE errors: the fifth failure raises
            // the matching error event and rethrows. For example, four auth errors followed by one
            // write error also rethrow on the last one.
            var retryCount = 5;
            while (!cancelPollSource.IsCancellationRequested)
            {
                try
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // Passcode bonding asks the OnPasscodeRequired callback for the code when a
                    // callback is set; other methods bond through the boot flow. Either way, the
                    // resulting bond information is saved for this device.
                    if (platform.TrustedBondMethod == HIPlatformTrustedBondMethod.Passcode)
                    {
                        var passcode = string.Empty;

                        if (OnPasscodeRequired != null)
                        {
                            passcode = await OnPasscodeRequired(platform, cancellationToken);
                        }

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        var deviceStorage = _deviceStorage;
                        var device = platform.Device;
                        var trustedBondInformation = await platform.CreateTrustedBondUsingPasscode(passcode);
                        deviceStorage.SaveTrustedBondInformation(device, trustedBondInformation);
                    }
                    else
                    {
                        var deviceStorage = _deviceStorage;
                        var device = platform.Device;
                        var trustedBondInformation = await platform.CreateTrustedBondUsingBoot(cancellationToken);
                        deviceStorage.SaveTrustedBondInformation(device, trustedBondInformation);
                    }

                    return;
                }
                catch (BLEDeviceDisconnectedException)
                {
                    // A disconnect is rethrown unless this run was already cancelled.
                    if (!cancelPollSource.IsCancellationRequested)
                    {
                        throw;
                    }

                    return;
                }
                catch (TrustedBondTimeoutException)
                {
                    // A bond timeout cancels this run, tears down the connections and reports
                    // FailedTimeout before rethrowing; HandleTriggerException then finds the token
                    // cancelled and leaves that status in place.
                    if (!cancelPollSource.IsCancellationRequested)
                    {
                        cancelPollSource.Cancel();
                        await Reset(false, false);
                        await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedTimeout);
                        throw;
                    }
                }
                catch (AuthNotAcceptedException exception)
                {
                    --retryCount;
                    if (retryCount == 0)
                    {
                        AuthenticationError?.Invoke(exception);
                        throw;
                    }
                }
                catch (AuthException exception)
                {
                    --retryCount;
                    if (retryCount == 0)
                    {
                        AuthenticationError?.Invoke(exception);
                        throw;
                    }
                }
                catch (BLEDeviceException exception)
                {
                    --retryCount;
                    if (retryCount == 0)
                    {
                        BLEDeviceError?.Invoke(exception);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the OS pairing check only when asked, then the platform support check. BLE errors
        /// are swallowed once the run is cancelled and rethrown otherwise;
        /// TerminateDiscoveryException passes through.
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
                if (!cancelToken.IsCancellationRequested)
                {
                    throw;
                }
            }
        }

        // ReSharper disable once CognitiveComplexity
        // ReSharper disable once CyclomaticComplexity
        private async Task HandlePlatformState(IHIPlatform platform, HIPlatformConnectionState state, bool check, CancellationToken cancellationToken)
        {
            Logger.Trace("{0} Start Platform State Change {1} in trusted bond {2} {3}", platform.Device.UUID, platform.State, platform.InTrustedBondCreation, TrustedBondPhase);

            // When the platform is Connecting outside bond creation, a stored trusted bond is
            // tried first; only when that fails is the instrument validated and a new bond
            // created.
            if (state == HIPlatformConnectionState.Connecting && !platform.InTrustedBondCreation)
            {
                // try establish old trusted bond
                var establishComplete = await EstablishTrustedBond(platform, cancellationToken);

                // need to bond
                if (!establishComplete)
                {
                    // validate instrument
                    await ValidateInstrument(platform, cancellationToken, check);

                    // create new trusted bond
                    await CreateTrustedBond(platform, cancellationToken);
                }
            }
            else if (state == HIPlatformConnectionState.Connected)
            {
                // validate instrument
                await ValidateInstrument(platform, cancellationToken, check);

                // The phase becomes TrustedConnected only when every platform obtained so far is
                // Connected; the platform is then bound to its side.
                if (_hiPlatformsToBeAttached.All(e => e.State == HIPlatformConnectionState.Connected))
                {
                    TrustedBondPhase = ConnectionManagerTrustedBondPhase.TrustedConnected;
                }

                SetDiscoverStates(ConnectionManagerDiscoverState.DiscoverKnownHIs, ConnectionManagerDiscoverIdleStatus.NotIdle);
                await AttachPlatformToSystem(platform);
            }
            else if (state == HIPlatformConnectionState.Disconnected && !platform.InTrustedBondCreation)
            {
                // A disconnect outside bond creation keeps the current discover state with
                // FailedHIsDisconnected and throws, which ends this platform's connection.
                await SetDiscoverStates(DiscoverState, ConnectionManagerDiscoverIdleStatus.FailedHIsDisconnected);

                throw new BLEDeviceDisconnectedException(platform.Device);
            }
            else
            {
                // For other states, if not every platform is Connected or in TrustedBondPairing
                // and at least one of them is pairing, the phase is left unchanged until the
                // others catch up.
                var fullyConnectedPlatforms = _hiPlatformsToBeAttached.All(p =>
                {
                    switch (p.State)
                    {
                        case HIPlatformConnectionState.TrustedBondPairing:
                        case HIPlatformConnectionState.Connected:
                            return true;
                        default:
                            return false;
                    }
                });

                if (!fullyConnectedPlatforms)
                {
                    var waitingForAttach = _hiPlatformsToBeAttached.Any(p => p.State == HIPlatformConnectionState.TrustedBondPairing);

                    if (waitingForAttach)
                    {
                        Logger.Trace("{0} Leaving in state {1} {2}", platform.Device.UUID, platform.State, TrustedBondPhase);
                        return;
                    }
                }
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // The phase follows the platform's current State, which may differ from the state
            // argument after the awaits above.
            switch (platform.State)
            {
                case HIPlatformConnectionState.Disconnected:
                case HIPlatformConnectionState.ConnectingGN:
                    TrustedBondPhase = platform.InTrustedBondCreation ? ConnectionManagerTrustedBondPhase.CreatingTrustedBond : ConnectionManagerTrustedBondPhase.Disconnected;
                    break;
                case HIPlatformConnectionState.Connecting:
                    TrustedBondPhase = platform.InTrustedBondCreation ? ConnectionManagerTrustedBondPhase.WaitingForBoot : ConnectionManagerTrustedBondPhase.Connecting;
                    break;
                case HIPlatformConnectionState.ConnectingTrustedBond:
                    TrustedBondPhase = ConnectionManagerTrustedBondPhase.StartingTrustedBond;
                    break;
                case HIPlatformConnectionState.TrustedBondPairing:
                    TrustedBondPhase = ConnectionManagerTrustedBondPhase.WaitingForBoot;
                    break;
                case HIPlatformConnectionState.TrustedBondPairingComplete:
                    TrustedBondPhase = ConnectionManagerTrustedBondPhase.Connecting;
                    break;
                case HIPlatformConnectionState.ConnectingBoot:
                    TrustedBondPhase = ConnectionManagerTrustedBondPhase.Connecting;
                    break;
                case HIPlatformConnectionState.Connected:
                    if (_hiPlatformsToBeAttached.All(e => e.State == HIPlatformConnectionState.Connected))
                    {
                        TrustedBondPhase = ConnectionManagerTrustedBondPhase.TrustedConnected;
                    }

                    break;
            }

            Logger.Trace("{0} End Platform State Change {1} {2}", platform.Device.UUID, platform.State, TrustedBondPhase);
        }

        #endregion

        #region conncetion state

        /// <summary>
        /// Disconnects every device in _connectedDevices; unlike Reset, it leaves bindings, cached
        /// platforms and the descriptor untouched.
        /// </summary>
        private async Task CleanUpCurrentConnectionState()
        {
            // Stop polling, for new devices
            _devicesToConnect.Clear();
            _foundDevices.Clear();

            // Disconnect all devices, regardless of connection state
            await Task.WhenAll(_connectedDevices.Select(d => d.Disconnect()));
            _connectedDevices.Clear();
        }

        #endregion

        #region connection managment properties

        /// <summary>
        /// Enabled if true else Disabled
        /// </summary>
        public bool Enabled
        {
            get => _enabled;
            // Only a real change is passed on, to the Enabled flag of every bound platform.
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
        /// Disables every bound platform in parallel, then marks the manager disabled, which also
        /// sets each platform's Enabled flag.
        /// </summary>
        public async Task DisableConnections()
        {
            await Task.WhenAll(_hiPlatformBindings.Select(async (g, p) => await g.HIPlatform.DisablePlatform()));
            Enabled = false;
        }

        /// <summary>
        /// Resumes every bound platform in parallel, then marks the manager enabled again.
        /// </summary>
        public async Task ResumeConnections()
        {
            await Task.WhenAll(_hiPlatformBindings.Select(async (g, p) => await g.HIPlatform.ResumePlatform()));
            Enabled = true;
        }

        #endregion

        #region Discover state handling

        public ConnectionManagerDiscoverState DiscoverState { get; protected set; }

        public ConnectionManagerDiscoverIdleStatus DiscoverIdleStatus { get; protected set; }

        // ReSharper disable once CognitiveComplexity
        private async Task SetDiscoverStates(ConnectionManagerDiscoverState discoverState, ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            // Calls Initialize on the BLE manager on every state change. When the radio is not
            // PoweredOn, any requested idle status becomes FailedBluetoothOff.
            _bleManager.Initialize();

            discoverIdleStatus = _bleManager.State != BLEState.PoweredOn ? ConnectionManagerDiscoverIdleStatus.FailedBluetoothOff : discoverIdleStatus;

            // An identical state pair raises no event and does not start bonding a second time.
            if (discoverState == DiscoverState && discoverIdleStatus == DiscoverIdleStatus)
            {
                return;
            }

            DiscoverState = discoverState;
            DiscoverIdleStatus = discoverIdleStatus;

            if (discoverState == ConnectionManagerDiscoverState.Idle && discoverIdleStatus == ConnectionManagerDiscoverIdleStatus.OkCompleteSystem && _entryFlowBondingRequired)
            {
                // Only bond the devices in the entry flow
                await BondIfRequired();
                // Bonding finishes before DiscoverStateChanged fires, and this restores the last
                // 0.05 held back in HearingInstrument_ConnectionProgressChanged.
                DiscoverProgress += 0.05;
            }

            DiscoverStateChanged?.Invoke(DiscoverState, DiscoverIdleStatus);
        }

        /// <summary>
        /// Serialized by _bondLock. Bonds every bound platform whose device is unbonded, waiting
        /// GNConstants.BondingDelay between bonds; each bond after the first restores 0.05 of
        /// progress. The flag is cleared afterwards, even when no device needed a bond.
        /// </summary>
        private async Task BondIfRequired()
        {
            var releaser = await _bondLock.LockAsync();
            using (releaser)
            {
                var isFirstBond = true;

                // ReSharper disable once PossibleNullReferenceException
                foreach (var hiPlatformBinding in _hiPlatformBindings.Where(p => p.HIPlatform.Device.BondedState == BLEBondState.None))
                {
                    if (!isFirstBond)
                    {
                        Logger.Trace("Waiting 5 seconds between bond operations");
                        await Task.Delay(GNConstants.BondingDelay);
                        DiscoverProgress += 0.05;
                    }
                    await BondAutomatically(hiPlatformBinding.HIPlatform, CancellationToken.None);
                    isFirstBond = false;
                }

                _entryFlowBondingRequired = false;
            }
        }

        #endregion

        #region Discover progress

        public double DiscoverProgress
        {
            get => _discoverProgress;
            private set
            {
                // Values above 1 are clamped to 1. The negated comparison also rejects NaN,
                // because comparing NaN with 0 gives false; infinity is rejected explicitly. For
                // example, 1.2 is stored as 1.0, and setting 1.0 again raises no event.
                if (value > 1.0)
                {
                    value = 1.0;
                }

                if (!(Math.Abs(value - _discoverProgress) > 0.0) || double.IsInfinity(value))
                {
                    return;
                }

                Logger.Trace("Discover progress {0}", value);
                _discoverProgress = value;

                DiscoverProgressChanged?.Invoke(DiscoverProgress);
            }
        }

        #endregion

        #region Trusted Bond Phase

        public ConnectionManagerTrustedBondPhase TrustedBondPhase
        {
            get => _trustedBondPhase;
            internal set
            {
                // Every assignment is logged, but TrustedBondPhaseChanged fires only on a real
                // change.
                Logger.Trace("FastConnectionManager SetTrustedBondPhase: {0}", value);
                if (value == _trustedBondPhase)
                {
                    return;
                }

                _trustedBondPhase = value;
                TrustedBondPhaseChanged?.Invoke(TrustedBondPhase);
            }
        }

        #endregion

        #region PasscodeHandling

        /// <summary>
        /// Async callback that supplies the passcode for passcode-based trusted bonding; when it is
        /// null, CreateTrustedBond goes ahead without calling it.
        /// </summary>
        public PasscodeRequired OnPasscodeRequired { get; set; }

        #endregion

        public bool AnyHearingInstrumentsPairedAtOSLevel()
        {
            // True when the pairing provider reports any configuration other than None.
            return _pairingProvider != null && _pairingProvider.Configuration != PairingConfiguration.None;
        }

        #region Discovery

        public void SuspendDiscovery()
        {
            // Cancels the current run and disconnects devices through EndPoll.
            EndPoll();
        }

        public void ResumeDiscovery()
        {
            StartPoll();
        }

        public async void TriggerDiscoveryAttempt(bool retryIfNoPairedHIsFound = false, Guid? seededDeviceIdLeft = null, Guid? seededDeviceIdRight = null)
        {
            // A running discovery is cancelled and its discover state reset before the new
            // discovery starts.
            if (_inDiscovery)
            {
                CancelDiscoveryAttempt();
                await Reset(false, true);
            }
            await TriggerDiscovery(seededDeviceIdLeft, seededDeviceIdRight);
        }

        public void CancelDiscoveryAttempt()
        {
            // The field is cleared before cancelling, so state-change handlers stop using this
            // source. Calling it with no run active does nothing.
            var prevSource = _cancelPollSource;
            _cancelPollSource = null;
            if (prevSource != null)
            {
                Logger.Trace("Cancelling discovery attempt");
                prevSource?.Cancel();
            }
        }

        /// <summary>
        /// Runs one discovery under _discoverLock. Every failure path ends in an Idle discover
        /// state, through SetDiscoverStates, TerminateDiscovery or HandleTriggerException.
        /// </summary>
        private async Task TriggerDiscovery(Guid? seededDeviceIdLeft = null, Guid? seededDeviceIdRight = null)
        {
            if (_hearingModel.DemoMode)
            {
                return;
            }

            // Same handoff as in StartPoll: the new source replaces the old one, the old one is
            // cancelled so its holder releases _discoverLock, and this run is identified from then
            // on by its captured source.
            var prevSource = _cancelPollSource;
            _cancelPollSource = new CancellationTokenSource();
            var cancelPollSource = _cancelPollSource;

            try
            {
                // _inDiscovery gives ConnectToDevice bounded connects and is cleared in finally;
                // entry-flow bonding is armed for the first Idle/OkCompleteSystem state.
                _inDiscovery = true;
                _entryFlowBondingRequired = true;
                if (prevSource != null && !prevSource.IsCancellationRequested)
                {
                    prevSource.Cancel();
                }

                using (await _discoverLock.LockAsync(cancelPollSource.Token))
                {
                    Logger.Trace(nameof(TriggerDiscoveryAttempt));

                    // Each discovery starts from scratch: status Undecided, lock-ins cleared, and
                    // a full reset of the descriptor and the discover state.
                    HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.Undecided;
                    _persistenceManager.ClearLockInInstruments();
                    await Reset(true, true);

                    // Without seeds, the system is discovered from devices the OS reports for the
                    // pairing configuration. With seeds, the given ids are locked in and connected
                    // directly.
                    if (!seededDeviceIdLeft.HasValue && !seededDeviceIdRight.HasValue)
                    {
                        _persistenceManager.UsesLockedInInstrument(false);

                        Logger.Trace(nameof(TriggerDiscoveryAttempt));

                        // With Bluetooth not powered on, or without OS pairing, discovery ends at
                        // once with the matching idle failure.
                        if (_bleManager.State == BLEState.PoweredOn)
                        {
                            if (_pairingProvider == null)
                            {
                                throw new Exception("Cannot call TriggerDiscoveryAttempt with no seed and without pairing provider");
                            }

                            if (_pairingProvider.Configuration == PairingConfiguration.None)
                            {
                                await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedNoPairedHIs);
                                return;
                            }

                            try
                            {
                                await SetDiscoverStates(ConnectionManagerDiscoverState.DiscoverUnknownHIs, DiscoverIdleStatus);
                                await DiscoverHearingSystem(cancelPollSource.Token);

                                // Supported is set only if this run was not cancelled in the
                                // meantime.
                                if (!cancelPollSource.IsCancellationRequested)
                                {
                                    HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.Supported;
                                }
                            }
                            catch (DiscoverNewHearingSystemException)
                            {
                                // No instruments paired message found. Abort the discovery
                                // but do not reset the connection manager state here.
                            }
                            catch (TerminateDiscoveryException)
                            {
                                // The discovery is terminated. Do not reset the connection
                                // manager state here.
                            }
                            catch (AuthNotAcceptedException exception)
                            {
                                // Auth failures map to their own idle statuses; any other error
                                // becomes FailedUnexpectedError unless a failure status has
                                // already been recorded.
                                HandleTriggerException(exception, cancelPollSource, ConnectionManagerDiscoverIdleStatus.FailedTrustedBondAuthNotAccepted);
                            }
                            catch (PasscodeBlockedException exception)
                            {
                                HandleTriggerException(exception, cancelPollSource, ConnectionManagerDiscoverIdleStatus.FailedTrustedBondAuthBlocked);
                            }
                            catch (Exception exception)
                            {
                                HandleTriggerException(exception, cancelPollSource);
                            }
                        }
                        else
                        {
                            await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedBluetoothOff);
                        }

                        return;
                    }

                    // Seeded mode persists locked-in use, so later StartPoll calls rebuild the
                    // device list from these UUIDs.
                    _persistenceManager.UsesLockedInInstrument(true);

                    _foundDevices.Clear();

                    if (seededDeviceIdLeft.HasValue)
                    {
                        _foundDevices.Add(_bleManager.CreateDevice(seededDeviceIdLeft.Value));

                        _persistenceManager.LockInLeftInstrument(seededDeviceIdLeft.ToString());
                    }

                    if (seededDeviceIdRight.HasValue)
                    {
                        _foundDevices.Add(_bleManager.CreateDevice(seededDeviceIdRight.Value));

                        _persistenceManager.LockInRightInstrument(seededDeviceIdRight.ToString());
                    }

                    // The expected count is the number of seeds: two seeds give Binaural, a left
                    // seed alone gives MonauralLeft, and otherwise the right seed alone gives
                    // MonauralRight.
                    _devicesToFind = _foundDevices.Count;
                    HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.Complete;

                    // Change Hearing system configuration according the seed values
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
                        HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralRight;
                    }

                    try
                    {
                        await SetDiscoverStates(ConnectionManagerDiscoverState.DiscoverUnknownHIs, DiscoverIdleStatus);
                        await ConnectPlatformsAndHandlePlatformState(cancelPollSource.Token);

                        if (!cancelPollSource.IsCancellationRequested)
                        {
                            HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.Supported;
                        }
                    }
                    catch (TerminateDiscoveryException)
                    {
                        // A failure clears the seeded lock-ins, so a later StartPoll does not
                        // reconnect them.
                        _persistenceManager.ClearLockInInstruments();
                    }
                    catch (Exception e)
                    {
                        _persistenceManager.ClearLockInInstruments();
                        HandleTriggerException(e, cancelPollSource);
                    }
                }
            }
            catch (Exception e)
            {
                // Also catches cancellation of the wait for the lock; HandleTriggerException then
                // returns early because the token is cancelled.
                HandleTriggerException(e, cancelPollSource);
            }
            finally
            {
                // Cleared on every exit path, including early returns and exceptions.
                _inDiscovery = false;
            }
        }


        /// <summary>
        /// Errors from a run that is already cancelled are only logged. Otherwise the run is
        /// cancelled, connections are reset, the source is dropped and the state goes to Idle,
        /// keeping any idle status other than NotIdle; for example, after FailedBluetoothOff the
        /// default FailedUnexpectedError is not applied.
        /// </summary>
        private void HandleTriggerException(Exception ex, CancellationTokenSource token, ConnectionManagerDiscoverIdleStatus nextDiscoverIdleState = ConnectionManagerDiscoverIdleStatus.FailedUnexpectedError)
        {
            Logger.Warn(ex, "Got exception while discover hearing instruments");

            if (token.IsCancellationRequested)
            {
                return;
            }

            token.Cancel();
            Reset(false, false);
            _cancelPollSource = null;

            SetDiscoverStates(ConnectionManagerDiscoverState.Idle, DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.NotIdle ? nextDiscoverIdleState : DiscoverIdleStatus);
        }

        /// <summary>
        /// Polls OS devices that offer LeaService until the expected count is present, then hands
        /// them on. The delays run 10, 50, 250 and then 500 ms, so the 15th retrieval, which ends
        /// discovery as incomplete with FailedHIsDisconnected, comes after 5810 ms of delays.
        /// </summary>
        private async Task DiscoverHearingSystem(CancellationToken cancelToken)
        {
            var DelayBeforeNextPoll = 10;
            var pollCount = 0;

            CalculateDevicesToFind();

            while (!cancelToken.IsCancellationRequested)
            {
                var connectedInstruments = await _bleManager.RetrieveDevices(new List<Guid> {GNConstants.LeaService});  // ReSharper disable once PossibleNullReferenceException
                ++pollCount;
                if (connectedInstruments.Count >= _devicesToFind)
                {
                    await TriggerDiscoverPolledInstruments(connectedInstruments, cancelToken);
                    break;
                }

                if (pollCount == 15)
                {
                    await SetIncompleteSystemStatus(connectedInstruments);
                    await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedHIsDisconnected);
                    throw new TerminateDiscoveryException();
                }

                await Task.Delay(DelayBeforeNextPoll, cancelToken);
                DelayBeforeNextPoll = Math.Min(500, 5 * DelayBeforeNextPoll);
            }
        }

        /// <summary>
        /// No devices means both sides are missing. With one device, the missing side depends on
        /// the pairing configuration, and Both is resolved by reading the device's side. Two or
        /// more devices leave the status as it is.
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

        private async Task ReportMissingSide(IReadOnlyList<IBLEDevice> connectedInstruments)
        {
            // Connects with -1 and true, discovers the side characteristic and reads it; a failed
            // connect, a missing characteristic or empty data leaves the status unchanged.
            var connectedInstrument = connectedInstruments.FirstOrDefault();

            if (connectedInstrument == null)
            {
                return;
            }

            if (await connectedInstrument.Connect(-1, true) != BLEDeviceState.Connected)
            {
                return;
            }

            var service = await connectedInstrument.DiscoverService(GNConstants.LeaService);
            var sideCharacteristic = await service.DiscoverCharacteristic(GNConstants.LeaSide);

            if (sideCharacteristic == null)
            {
                return;
            }

            await sideCharacteristic.Read();

            var data = sideCharacteristic.Data;

            if (data == null || data.Length <= 0)
            {
                return;
            }

            // A first byte of 0 is read as Left and any other value as Right. The reported missing
            // side is the opposite of the one returned by this mapping.
            var side = sideCharacteristic.Data[0] == 0 ? HearingInstrumentSide.Left : HearingInstrumentSide.Right;

            HearingSystemDescriptor.DiscoveredHearingSystemStatus = side == HearingInstrumentSide.Left ? DiscoveredHearingSystemStatus.IncompleteRightSideMissing : DiscoveredHearingSystemStatus.IncompleteLeftSideMissing;
        }

        // ReSharper disable once CognitiveComplexity
        // ReSharper disable once CyclomaticComplexity
        private void HIStateSync(HearingInstrument rightInstrument, HearingInstrument leftInstrument)
        {
            // For every connected device whose UUID string matches an instrument's UUID, that
            // instrument becomes Connected if the device is connected and Paired otherwise.
            // Instruments without a matching device keep their state.
            foreach (var Gn in _connectedDevices)
            {
                var state = Gn.State == BLEDeviceState.Connected ? HearingInstrumentState.Connected : HearingInstrumentState.Paired;

                if (leftInstrument.UUID != null)
                {
                    if (Gn.UUID.ToString() == leftInstrument.UUID)
                    {
                        leftInstrument.State = state;
                    }
                }

                if (rightInstrument.UUID != null)
                {
                    if (Gn.UUID.ToString() == rightInstrument.UUID)
                    {
                        rightInstrument.State = state;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the pairing configuration to the descriptor configuration and instrument states.
        /// Both gives Binaural unless a bimodal side is locked in, in which case the locked side is
        /// NotUsed and the other side forms a monaural system; Left or Right gives a monaural
        /// system with the opposite side NotUsed.
        /// </summary>
        private void AdjustSystemBasedOnPairingProvider()
        {
            var left = _hearingSystemLive.Left as HearingInstrument;
            var right = _hearingSystemLive.Right as HearingInstrument;

            if (_pairingProvider.Configuration == PairingConfiguration.None)
            {
                // With no OS pairing, both sides are NotUsed unless locked-in mode is on and
                // scanning for discovery is allowed.
                if (!_persistenceManager.UsesLockedInInstrument() || !_configurationManager.UseScanForDiscovery)
                {
                    HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;
                    HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.None;
                    // ReSharper disable PossibleNullReferenceException
                    left.State = HearingInstrumentState.NotUsed;
                    right.State = HearingInstrumentState.NotUsed;
                    // ReSharper restore PossibleNullReferenceException
                }
            }
            else
            {
                if (_pairingProvider.Configuration == PairingConfiguration.Both)
                {
                    var bimodalLockedInSide = _persistenceManager.BimodalLockedIn();

                    if (bimodalLockedInSide == BimodalSide.None)
                    {
                        HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.Binaural;
                        HIStateSync(right, left);
                    }
                    else if (bimodalLockedInSide == BimodalSide.Left)
                    {
                        HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralRight;
                        HIStateSync(right, left);

                        // ReSharper disable once PossibleNullReferenceException
                        left.State = HearingInstrumentState.NotUsed;
                    }
                    else
                    {
                        HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralLeft;
                        HIStateSync(right, left);

                        // ReSharper disable once PossibleNullReferenceException
                        right.State = HearingInstrumentState.NotUsed;
                    }
                }
                else if (_pairingProvider.Configuration == PairingConfiguration.Left)
                {
                    HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralLeft;
                    HIStateSync(right, left);

                    // ReSharper disable once PossibleNullReferenceException
                    right.State = HearingInstrumentState.NotUsed;
                }
                else if (_pairingProvider.Configuration == PairingConfiguration.Right)
                {
                    HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralRight;
                    HIStateSync(right, left);

                    // ReSharper disable once PossibleNullReferenceException
                    left.State = HearingInstrumentState.NotUsed;
                }
            }
        }

        /// <summary>
        /// Compares devices offering any configured service with those offering LeaService. Equal
        /// counts mean every instrument is visible, so all are connected in parallel; a different
        /// non-zero count goes to the single-device handler; zero means unsupported.
        /// </summary>
        private async Task TriggerDiscoverPolledInstruments(List<IBLEDevice> connectedInstruments, CancellationToken cancelToken)
        {
            var freshConstellationTimeout = await _bleManager.RetrieveDevices(_serviceUuiDs);

            if (freshConstellationTimeout.Count == connectedInstruments.Count)
            {
                AdjustSystemBasedOnPairingProvider();
                HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.Complete;
                await Task.WhenAll(connectedInstruments.Select(async e => await ConnectToDevice(e, cancelToken, true)));
            }
            else if (freshConstellationTimeout.Count > 0)
            {
                // Case where MFI accessory connects but not the HI.
                await HandleCochlearPairedDevices(freshConstellationTimeout[0], cancelToken);
            }
            else
            {
                HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;
                await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedUnsupportedHIs);
            }
        }

        // ReSharper disable once CognitiveComplexity
        private async Task HandleCochlearPairedDevices(IBLEDevice gnDevice, CancellationToken cancelToken)
        {
            // One device fewer is expected. The side byte decides the configuration: 1 gives
            // MonauralRight with Left locked as the bimodal side, and any other single byte gives
            // MonauralLeft with Right locked; data of any other length leaves the configuration
            // unchanged.
            _devicesToFind--;
            var hiLeft = _hearingSystemLive.Left as HearingInstrument;
            var hiRight = _hearingSystemLive.Right as HearingInstrument;

            // Connect the device first
            if (await gnDevice.Connect(-1, _mobileDeviceCapabilities.RequiredConnectionMethod == MobileDeviceConnectionMethod.Auto, cancelToken) == BLEDeviceState.Connected)
            {
                var service = await gnDevice.DiscoverService(GNConstants.LeaService);

                if (service != null)
                {
                    var side = await service.DiscoverCharacteristic(GNConstants.LeaSide);
                    await side.Read();
                    var data = side.Data;

                    if (data != null && data.Length == 1)
                    {
                        // Verify that Gn belongs to left or right side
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

            // The temporary connection used to read the side is closed before the regular
            // ConnectToDevice path takes over.
            await gnDevice.Disconnect();
            await ConnectToDevice(gnDevice, cancelToken, true);
        }

        #endregion

        #region Disconnect and Forget

        /// <summary>
        /// see base class
        /// </summary>
        public Task DisconnectAsync()
        {
            Logger.Trace("ConnectionManager DisconnectAsync");

            // Same teardown as SuspendDiscovery, but the task is returned for the caller to await.
            return EndPoll();
        }

        /// <summary>
        /// see base class
        /// </summary>
        public void ClearTrustedBondInformation()
        {
            Logger.Trace("ConnectionManager ClearTrustedBondInformation");

            _deviceStorage.ClearTrustedBondInformation();
        }

        public TrustedBondInformation? GetTrustedBondInformation(Guid uuid)
        {
            // Callers treat a result without a value as an unknown device:
            // PollForConnectedInstruments then reports a new system, and EstablishTrustedBond
            // falls back to creating a bond.
            return _deviceStorage.GetTrustedBondInformation(uuid);
        }

        #endregion

        public IHIPlatformBinding GetHIPlatformBindingForHI(IHearingInstrument hearingInstrument)
        {
            // Null when the instrument's UUID is null or not a valid GUID; SingleOrDefault throws
            // if two bindings share the device UUID.
            return Guid.TryParse(hearingInstrument.UUID, out var uuid)
                ? _hiPlatformBindings.SingleOrDefault(e => e.HIPlatform.Device.UUID == uuid)
                : null;
        }
        
        protected virtual void OnBleDeviceConnectionTimeout(IBLEDevice device)
        {
            // Virtual hook raised from ConnectToDevice when a bounded discovery connect does not
            // reach Connected.
            BleDeviceConnectionTimeoutEvent?.Invoke(this, device);
            Logger.Debug("OnBleDeviceConnectionTimeout device: {0}", device.UUID);
        }
    }
}
