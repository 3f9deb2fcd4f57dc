/*
 * Runs Auracast broadcast scanning and streaming on a pair of hearing instruments by writing
 * opcode-prefixed byte arrays to each instrument's AuracastOperation property, and treats later
 * changes of that same property as notifications from the instrument. Requests go through
 * RequestAuracastOperationWithResponse, which records an expected opcode and optional first
 * payload byte per side and then blocks on that side's AutoResetEvent for up to five seconds, or
 * through RequestAuracastOperationNoResponse, which only writes. Incoming changes pass
 * AuracastOperationChanged, the guard and HandleReceivedNotification, which updates state or
 * raises events by opcode and only then signals a matching waiter. Initialize must succeed before
 * StartScanning. Per-side state lives in two-element arrays indexed by (int)side.
 */
using Common.Extensions;
using Common.Logging;
using BLE.HI;
using Model.Auracast.DataModels;
using Model.Auracast.EventArgs;
using Model.Auracast.Enums;
using Model.Auracast.Parser;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Model.Extensions.PropertyChangedSubscription;

namespace Model.Auracast.Manager
{
    public class AuracastManager : IAuracastManager, IDisposable
    {
        #region private members

        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<AuracastManager>();

        private readonly IHearingModel _hearingModel;

        /// <summary>
        /// Set by HandleExpectedNotification and consumed by WaitForResponse; an AutoResetEvent
        /// releases one wait per Set.
        /// </summary>
        private readonly AutoResetEvent[] _notificationEvents = { new AutoResetEvent(false), new AutoResetEvent(false) }; // index 0 = left, index 1 = right
        /// <summary>
        /// Opcode the pending request on that side waits for; WaitForResponse resets it to 0
        /// afterwards so unrelated notifications no longer match.
        /// </summary>
        private readonly byte[] _expectedNotificationOpcodes = new byte[2]; // use index 0 for left and 1 for right
        /// <summary>
        /// When null, any payload with the expected opcode completes the request; otherwise the
        /// payload's first byte must equal this value.
        /// </summary>
        private readonly byte?[] _expectedSuccessfulResponseValues = new byte?[2]; // use index 0 for left and 1 for right
        /// <summary>
        /// Last array written to each side, kept so the guard can drop the property-changed echo of
        /// this class's own write.
        /// </summary>
        private readonly byte[][] _currentAuracastOperations = { Array.Empty<byte>(), Array.Empty<byte>() }; // use index 0 for left and 1 for right
        /// <summary>
        /// Per-side busy flag; a second request on a busy side is rejected with false rather than
        /// queued.
        /// </summary>
        private readonly bool[] _requestsOngoing = { false, false };

        private IDisposable _subscriptionLeftHi;
        private IDisposable _subscriptionRightHi;

        /// <summary>
        /// Side used for scanning and the supported-features query; Initialize sets it and
        /// ChangeSide moves it before every StartScanning.
        /// </summary>
        private HearingInstrumentSide _currentSide;
        /// <summary>
        /// Filled from a SupportedFeatures notification and handed to the parser when found sources
        /// are decoded.
        /// </summary>
        private AuracastParser.SupportedFeatures _supportedFeatures;

        /// <summary>
        /// Per-side results of the StreamingInfo query; GetActiveStreaming clears both, the
        /// notification handler fills them, and MergeActiveAuracastStreams combines them.
        /// </summary>
        private AuracastStream _activeLeftAuracastStream;
        private AuracastStream _activeRightAuracastStream;

        private bool _initialized;
        private bool _initialisationOngoing;

        /// <summary>
        /// Both timeouts are sent as single bytes in the start-scanning operation, so Initialize
        /// limits them to 0..255 seconds.
        /// </summary>
        private byte _initialScanTimeoutSeconds;
        private byte _scanTimeoutSeconds;

        /// <summary>
        /// Upper bound for each per-side wait in WaitForResponse; a request that sees no matching
        /// notification in this time returns false.
        /// </summary>
        private static TimeSpan NotificationEventTimeout { get { return TimeSpan.FromSeconds(5); } }

        #endregion

        #region events

        public event EventHandler<AuracastScanStatusEventArgs> OnScanStatusChanged;
        public event EventHandler<AuracastStreamStatusEventArgs> OnStreamStatusChanged;
        public event EventHandler<AuracastStream> OnAuracastStreamFound;

        #endregion

        #region public members

        /// <summary>
        /// Written by StartStreaming, StopStreaming and GetActiveStreaming.
        /// </summary>
        public AuracastStream ActiveStream { get; private set; }

        /// <summary>
        /// Cleared at the start of each StartScanning and appended to by every FoundSource
        /// notification.
        /// </summary>
        public ObservableCollection<AuracastStream> FoundStreams { get; set; } = new ObservableCollection<AuracastStream>();

        #endregion

        #region private properties

        /// <summary>
        /// Recomputed on every access: connected instruments that are neither charging nor in the
        /// charger, so two accesses within one method can differ.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<IHearingInstrument> AvailableHearingInstruments => _hearingModel.CurrentHearingSystem.GetConnectedHearingInstruments().Where(hi => hi.BatteryChargingState == BatteryChargingState.Notcharging && !hi.InCharger).ToList();

        /// <summary>
        /// Sorted by the enum's value, so loops over sides visit them in enum order.
        /// </summary>
        private System.Linq.IOrderedEnumerable<HearingInstrumentSide> AvailableHearingInstrumentSides => AvailableHearingInstruments.Select(hi => hi.Side).OrderBy(side => side);

        #endregion

        #region public functions

        /// <summary>
        /// Throws on a null model. Handlers are attached only when both instruments support
        /// Auracast; without them no notification is seen, so every request that waits for a
        /// response runs into the five-second timeout.
        /// </summary>
        public AuracastManager(IHearingModel hearingModel)
        {
            _hearingModel = hearingModel ?? throw new System.ArgumentNullException(nameof(hearingModel));

            if (!_hearingModel.CurrentHearingSystem.IsFeatureSupportedByBothInstruments(SupportedFeatures.Auracast))
                return;

            AttachEventHandlers();
        }

        /// <summary>
        /// Returns true at once when already initialized and false when another call is still
        /// running. Each failure path clears _initialisationOngoing so that the call can be
        /// retried.
        /// </summary>
        public async Task<bool> Initialize(IAuracastManagerConfiguration configuration)
        {
            if (_initialized)
                return true;

            Logger.Info("Initialize requested");

            if (_initialisationOngoing)
            {
                Logger.Warn("Initialization already ongoing, request aborted");
                return false;
            }
            _initialisationOngoing = true;

            // TotalSeconds is a double, so fractional values pass the check and are truncated by
            // the cast below: 12.7 seconds becomes 12, while 300 seconds is rejected.
            if (configuration.InitialScanTimeout.TotalSeconds > byte.MaxValue || configuration.InitialScanTimeout.TotalSeconds < byte.MinValue)
            {
                Logger.Error("Initial scan timeout is out of range (min 0 seconds and max 255 seconds), initialization failed");
                _initialisationOngoing = false;
                return false;
            }
            _initialScanTimeoutSeconds = (byte)configuration.InitialScanTimeout.TotalSeconds;
            Logger.Info("Initial scan timeout set to {0} seconds", _initialScanTimeoutSeconds);

            if (configuration.ScanTimeout.TotalSeconds > byte.MaxValue || configuration.ScanTimeout.TotalSeconds < byte.MinValue)
            {
                Logger.Error("Scan timeout is out of range (min 0 seconds and max 255 seconds), initialization failed");
                _initialisationOngoing = false;
                return false;
            }
            _scanTimeoutSeconds = (byte)configuration.ScanTimeout.TotalSeconds;
            Logger.Info("Scan timeout set to {0} seconds", _scanTimeoutSeconds);

            if (!AvailableHearingInstruments.Any())
            {
                Logger.Error("No available hearing instruments, initialization failed");
                _initialisationOngoing = false;
                return false;
            }
            // The supported-features query below runs on this side, so it needs at least one
            // available instrument.
            _currentSide = AvailableHearingInstrumentSides.FirstOrDefault(); // Retrieves Left first (first side in enum) or None
            Logger.Info("Active scan side set to {0}", _currentSide);

            // Completes only after the SupportedFeatures notification has been parsed into
            // _supportedFeatures.
            if (!await GetSupportedAuracastFeatures())
            {
                Logger.Error("Failed to get supported Auracast features, initialization failed");
                _initialisationOngoing = false;
                return false;
            }

            Logger.Info("Initialization successfully completed");
            _initialisationOngoing = false;
            _initialized = true;
            return true;
        }

        /// <summary>
        /// Unlike the other public operations, a call before a successful Initialize throws instead
        /// of returning false.
        /// </summary>
        public async Task<bool> StartScanning()
        {
            if (!_initialized)
            {
                var message = $"'{this.GetType().Name}' has not been initialized. Please call {this.GetType().Name}.Initialize() first.";
                Logger.Error(message);
                throw new System.InvalidOperationException(message);
            }

            // With both sides available the side alternates: Initialize leaves it on the first
            // side in enum order, so the first scan runs on the other side and the next scan goes
            // back. If the current side is gone, it moves to the remaining one.
            ChangeSide(); // Change scanning side before requesting to make sure to use an available scan side

            Logger.Info("Start scanning for Auracast devices requested on {0} side", _currentSide);

            if (!AvailableHearingInstruments.Any())
            {
                Logger.Error("No available hearing instruments, request for start scanning aborted");
                return false;
            }

            // Cleared before the request so the collection holds only sources reported by this
            // scan.
            FoundStreams.Clear();

            // Opcode 0x06 followed by the two timeout bytes, e.g. timeouts of 10 and 30 seconds
            // give {0x06, 0x0A, 0x1E}. Nothing waits for a reply; sources arrive later as
            // FoundSource notifications.
            var startScanningOperation = new byte[] { 0x06, _initialScanTimeoutSeconds, _scanTimeoutSeconds };
            var result = await RequestAuracastOperationNoResponse(startScanningOperation, _currentSide);

            if (result)
                Logger.Info("Start scanning for Auracast devices requested successfully completed on {0} side", _currentSide);
            else
                Logger.Warn("Start scanning for Auracast devices requested completed with errors on {0} side", _currentSide);

            return result;
        }

        /// <summary>
        /// Needs no initialization check and targets whichever side the last StartScanning chose.
        /// </summary>
        public async Task<bool> StopScanning()
        {
            Logger.Info("Stop scanning for Auracast devices requested on {0} side", _currentSide);

            if (!AvailableHearingInstruments.Any())
            {
                Logger.Error("No available hearing instruments, request for stop scanning aborted");
                return false;
            }

            var stopScanningOperation = new byte[] { 0x07 };
            // Waits for opcode 0x11 with first payload byte 0x01; if 0x11 is not a defined
            // AuracastOpcode, UpdateRequestResponseParameters falls back to waiting for 0x07.
            var result = await RequestAuracastOperationWithResponse(stopScanningOperation, _currentSide, 0x11, 0x01);

            if (result)
                Logger.Info("Stop scanning for Auracast devices requested successfully completed on {0} side", _currentSide);
            else
                Logger.Warn("Stop scanning for Auracast devices requested completed with errors on {0} side", _currentSide);

            return result;
        }

        /// <summary>
        /// The broadcast code is checked once, before any side is contacted. The sides are then
        /// requested one after another; if any side fails, ActiveStream becomes null while sides
        /// that already succeeded keep their request.
        /// </summary>
        public async Task<bool> StartStreaming(AuracastStream auracastStream)
        {
            Logger.Info("Start Auracast streaming requested");

            if (!AvailableHearingInstruments.Any())
            {
                Logger.Error("No available hearing instruments, request for start streaming aborted");
                return false;
            }

            var overallSuccessful = true;

            if (!AuracastParser.CheckBroadcastCode(auracastStream))
                return false;

            foreach (var side in AvailableHearingInstrumentSides)
            {
                // Sides are not rolled back, and later sides are still tried after a failure.
                if (!await StartStreamingForSide(auracastStream, side))
                    overallSuccessful = false;
            }

            if (overallSuccessful)
            {
                ActiveStream = auracastStream;
                Logger.Info("Start Auracast streaming requested successfully completed");
            }
            else
            {
                ActiveStream = null;
                Logger.Warn("Start Auracast streaming requested completed with errors");
            }

            LogActiveStreamPayloads();

            return overallSuccessful;
        }

        /// <summary>
        /// Sends opcode 0x05 to each available side and waits for opcode 0x12 with value 0x01.
        /// ActiveStream is cleared only when every side succeeded and otherwise keeps its previous
        /// value.
        /// </summary>
        public async Task<bool> StopStreaming()
        {
            Logger.Info("Stop Auracast streaming requested");

            if (!AvailableHearingInstruments.Any())
            {
                Logger.Error("No available hearing instruments, request for stop streaming aborted");
                return false;
            }

            var overallSuccessful = true;
            var stopStreamOperation = new byte[] { 0x05 };
            
            foreach (var side in AvailableHearingInstrumentSides)
            {
                if (!await RequestAuracastOperationWithResponse(stopStreamOperation, side, 0x12, 0x01))
                    overallSuccessful = false;
            }

            if (overallSuccessful)
            {
                ActiveStream = null;
                Logger.Info("Stop Auracast streaming requested successfully completed");
            }
            else
                Logger.Warn("Stop Auracast streaming requested completed with errors");

            LogActiveStreamPayloads();

            return overallSuccessful;
        }

        /// <summary>
        /// Both per-side fields are cleared first, so a side that is not queried stays null and is
        /// filled from the other side during the merge. The whole call returns null as soon as one
        /// side fails.
        /// </summary>
        public async Task<AuracastStream> GetActiveStreaming()
        {
            Logger.Info("Active Auracast streaming requested");

            if (!AvailableHearingInstruments.Any())
            {
                Logger.Error("No available hearing instruments, request for active streaming aborted");
                return null;
            }

            Logger.Info("Available hearing instruments: {0}", AvailableHearingInstruments.Count);

            var requestStreamingInfo = new byte[] { 0x0A };
            _activeLeftAuracastStream = null;
            _activeRightAuracastStream = null;

            foreach (var side in AvailableHearingInstrumentSides)
            {
                // Without a response opcode the request waits for opcode 0x0A itself with any
                // payload; the StreamingInfo handler has already stored that side's stream when
                // the wait returns.
                if (!await RequestAuracastOperationWithResponse(requestStreamingInfo, side))
                {
                    Logger.Error("Failed to get active streaming for {0} side, request for active streaming aborted", side);
                    return null;
                }
            }

            // Returns null when neither side reported a stream, and ActiveStream is then set to
            // null too.
            var activeAuracastStream = MergeActiveAuracastStreams();
            
            ActiveStream = activeAuracastStream;

            Logger.Info("Active Auracast streaming request successfully completed");

            LogStream(ActiveStream, true);

            return activeAuracastStream;
        }

        #endregion

        #region private functions

        /// <summary>
        /// The returned subscriptions are kept only so that Dispose can end them.
        /// </summary>
        private void AttachEventHandlers()
        {
            const string propertyName = nameof(IAdvancedHearingInstrument.AuracastOperation);
            _subscriptionLeftHi = _hearingModel.CurrentHearingSystem.Left.SubscribePropertyChanged(propertyName, _ => AuracastOperationChanged(HearingInstrumentSide.Left));
            _subscriptionRightHi = _hearingModel.CurrentHearingSystem.Right.SubscribePropertyChanged(propertyName, _ => AuracastOperationChanged(HearingInstrumentSide.Right));
        }

        /// <summary>
        /// Runs on whichever thread raises the property change, and events and FoundStreams updates
        /// from the handlers happen on that thread as well.
        /// </summary>
        private void AuracastOperationChanged(HearingInstrumentSide side)
        {
            if(!GuardAuracastOperationChanged(side))
                return;

            var auracastOperation = _hearingModel.CurrentHearingSystem.GetHearingInstrumentForSide(side).AuracastOperation;
            
            Logger.Trace("Auracast operation changed {0}: {1}", side, auracastOperation.ToValueString());
            
            HandleReceivedNotification(side, auracastOperation);
        }

        /// <summary>
        /// Filters property changes down to real notifications: a null value, a value byte-equal to
        /// the last array written to that side, and any value shorter than an opcode plus one byte
        /// are all dropped.
        /// </summary>
        private bool GuardAuracastOperationChanged(HearingInstrumentSide side)
        {
            var auracastOperation = _hearingModel.CurrentHearingSystem.GetHearingInstrumentForSide(side).AuracastOperation;

            if (auracastOperation == null || auracastOperation == Array.Empty<byte>()) // No change
                return false;

            // The write in SetAuracastOperation raises this property change too; because the array
            // is recorded there first, that echo is caught here. A notification identical to the
            // last request is dropped as well.
            if (_currentAuracastOperations[(int)side].SequenceEqual(auracastOperation)) // Not a notification from Auracast operation
                return false;

            if (auracastOperation.Length < 2) // Opcode + value (optional) - value is declared 'optional' for each opcode - sanity check
            {
                Logger.Error("Auracast operation notification is too short");
                return false;
            }

            return true;
        }

        private void HandleReceivedNotification(HearingInstrumentSide side, byte[] auracastOperation)
        {
            // First byte is the opcode, the rest is the payload; e.g. {0x0A, 0x01, 0x02} gives
            // opcode 0x0A and payload {0x01, 0x02}.
            var opcode = (AuracastOpcode)auracastOperation[0];
            var payload = auracastOperation.AsSpan(1, auracastOperation.Length - 1).ToArray(); // Payload without opcode

            switch (opcode)
            {
                case AuracastOpcode.SupportedFeatures: HandleReceivedSupportedFeatures(payload); break;
                case AuracastOpcode.StreamingInfo: HandleReceivedStreamingInformation(side, payload); break;
                case AuracastOpcode.FoundSource: HandleReceivedFoundSource(payload); break;
                case AuracastOpcode.ScanningStatus: HandleReceivedScanningStatus(payload); break;
                case AuracastOpcode.StreamingStatus: HandleReceivedStreamingStatus(payload); break;
                default: Logger.Error("Unknown notification from Auracast operation {0}", opcode.ToValueString()); break;
            }

            // Runs after the dispatch on purpose, so parsed state such as _supportedFeatures or
            // the per-side stream is stored before a waiting request is released.
            HandleExpectedNotification(side, opcode, payload);
        }

        /// <summary>
        /// Returns without signaling when the opcode is not the one expected for that side or the
        /// first payload byte differs from the expected value; the waiting request then ends on the
        /// five-second timeout.
        /// </summary>
        private void HandleExpectedNotification(HearingInstrumentSide side, AuracastOpcode opcode, byte[] payload)
        {
            if ((byte)opcode != _expectedNotificationOpcodes[(int)side])
                return;

            if (_expectedSuccessfulResponseValues[(int)side] != null)
            {
                if (payload.Length == 0 || _expectedSuccessfulResponseValues[(int)side] != payload[0])
                {
                    Logger.Error("Expected notification has correct opcode ({0}) but wrong value ({1}) expected value is {2}", 
                        ((byte)opcode).ToValueString(), payload[0].ToValueString(), _expectedSuccessfulResponseValues[(int)side].ToValueString());
                    return;
                }

                Logger.Trace("Received expected notification for Auracast operation {0} with value {1}" , ((byte)opcode).ToValueString(), payload[0].ToValueString());
            }
            else
            {
                Logger.Trace("Received expected notification for Auracast operation {0}", ((byte)opcode).ToValueString());
            }

            // A Set with no thread waiting keeps the event signaled until the next WaitOne on that
            // side consumes it.
            _notificationEvents[(int)side].Set();
        }

        #region handle received notifications

        private void HandleReceivedSupportedFeatures(byte[] payload)
        {
            // Replaces the previous feature set each time such a notification arrives.
            _supportedFeatures = AuracastParser.ParseSupportedFeatures(payload);
        }

        private void HandleReceivedStreamingInformation(HearingInstrumentSide side, byte[] payload)
        {
            // The side decides which field receives the result; the trace line below prints only
            // that side's BLE data.
            var activeAuracastStream = AuracastParser.ParseStreamingInformation(side, payload);

            if (side == HearingInstrumentSide.Left)
            {
                _activeLeftAuracastStream = activeAuracastStream;
                Logger.Trace("Left Auracast stream updated: {0}", _activeLeftAuracastStream?.Left?.BleData.ToValueString());
            }
            else
            {
                _activeRightAuracastStream = activeAuracastStream;
                Logger.Trace("Right Auracast stream updated: {0}", _activeRightAuracastStream?.Right?.BleData.ToValueString());
            }
        }

        private void HandleReceivedFoundSource(byte[] payload)
        {
            // One payload can describe several streams; each is logged, added to FoundStreams and
            // announced through OnAuracastStreamFound, in parser order.
            var auracastStreams = AuracastParser.ParseFoundAuracastSource(payload, _supportedFeatures);
            
            auracastStreams.ForEach(auracastStream =>
            {
                LogStream(auracastStream);
                FoundStreams.Add(auracastStream);
                OnAuracastStreamFound?.Invoke(this, auracastStream);
            });
        }

        private void HandleReceivedScanningStatus(byte[] payload)
        {
            var scanningStatusCode = AuracastParser.ParseScanningStatus(payload);

            // An Undefined parse result raises no event.
            if (scanningStatusCode != ScanningStatusCodes.Undefined)
                OnScanStatusChanged?.Invoke(this, new AuracastScanStatusEventArgs { Code = scanningStatusCode });
        }

        private void HandleReceivedStreamingStatus(byte[] payload)
        {
            var streamStatusCode = AuracastParser.ParseStreamingStatus(payload);

            // As with scanning status, Undefined results are not forwarded.
            if (streamStatusCode != StreamStatusCodes.Undefined)
                OnStreamStatusChanged?.Invoke(this, new AuracastStreamStatusEventArgs { Code = streamStatusCode });
        }

        /// <summary>
        /// Shared fields come from the left stream and fall back to the right one. The Left part
        /// takes the left stream's Left data, else the right stream's Right data, and the Right
        /// part does the reverse, so a single-side report fills both parts with that side's data.
        /// </summary>
        private AuracastStream MergeActiveAuracastStreams()
        {
            if (_activeLeftAuracastStream == null && _activeRightAuracastStream == null)
                return null;

            var name = _activeLeftAuracastStream?.Name ?? _activeRightAuracastStream?.Name;
            var isSupported = (_activeLeftAuracastStream?.IsSupported ?? _activeRightAuracastStream?.IsSupported).Value; // Assume next value is not null
            var isEncrypted = (_activeLeftAuracastStream?.IsEncrypted ?? _activeRightAuracastStream?.IsEncrypted).Value; // Assume next value is not null
            var programInfo = _activeLeftAuracastStream?.ProgramInfo ?? _activeRightAuracastStream?.ProgramInfo;
            var language = _activeLeftAuracastStream?.Language ?? _activeRightAuracastStream?.Language;
            var samplingsFrequency = _activeLeftAuracastStream?.SamplingsFrequency ?? _activeRightAuracastStream?.SamplingsFrequency;
            var rssi = (_activeLeftAuracastStream?.Rssi ?? _activeRightAuracastStream?.Rssi).Value; // Assume next value is not null
            var bluetoothAddress = _activeLeftAuracastStream?.BluetoothAddress ?? _activeRightAuracastStream?.BluetoothAddress;
            // E.g. only the right instrument reported: left and right both become the right
            // stream's Right data.
            var left = _activeLeftAuracastStream?.Left ?? _activeRightAuracastStream?.Right;
            var right = _activeRightAuracastStream?.Right ?? _activeLeftAuracastStream?.Left;
            // The broadcast code is merged the same way, left first.
            var data = _activeLeftAuracastStream?.BroadcastCode ?? _activeRightAuracastStream?.BroadcastCode;

            return new AuracastStream
            {
                Name = name,
                IsSupported = isSupported,
                IsEncrypted = isEncrypted,
                ProgramInfo = programInfo,
                BroadcastCode = data,
                Language = language,
                SamplingsFrequency = samplingsFrequency,
                Rssi = rssi,
                BluetoothAddress = bluetoothAddress,
                Left = left,
                Right = right
            };

        }

        #endregion

        /// <summary>
        /// Alternates the scan side only for Binaural, PreferBinaural and Streaming configurations;
        /// any other configuration keeps the current side.
        /// </summary>
        private void ChangeSide()
        {
            switch (_hearingModel.CurrentHearingSystem.Configuration)
            {
                case HearingSystemConfiguration.Binaural:
                case HearingSystemConfiguration.PreferBinaural:
                case HearingSystemConfiguration.Streaming:
                    if (AvailableHearingInstrumentSides.Any())
                    {
                        var oldSide = _currentSide;
                        // The first available side that differs from the current one is taken;
                        // with a single instrument that already is the current side, nothing
                        // changes.
                        if (AvailableHearingInstrumentSides.Any(side => side != oldSide))
                        {
                            _currentSide = AvailableHearingInstrumentSides.FirstOrDefault(side => side != oldSide);
                            Logger.Info("Changed active scan side to {0}", _currentSide);
                        }
                        else
                        {
                            Logger.Warn("No change in active scan side due to other side is not available");
                        }
                    }
                    else
                    {
                        Logger.Error("No change in active scan side due to no available hearing instruments");
                    }
                    break;
                default:
                    Logger.Error("No change in active scan side due to unknown hearing system configuration");
                    break;
            }
        }

        /// <summary>
        /// Sends opcode 0x09 on the current side and waits for a notification with the same opcode
        /// and any payload.
        /// </summary>
        private async Task<bool> GetSupportedAuracastFeatures()
        {
            Logger.Info("Get supported features for Auracast requested on {0} side", _currentSide);

            if (!AvailableHearingInstruments.Any())
            {
                Logger.Error("No available hearing instruments, request for supported features aborted");
                return false;
            }

            var getSupportedFeaturesOperation = new byte[] { 0x09 };
            var result = await RequestAuracastOperationWithResponse(getSupportedFeaturesOperation, _currentSide);

            if (result)
                Logger.Info("Get supported features for Auracast requested successfully completed on {0} side", _currentSide);
            else
                Logger.Warn("Get supported features for Auracast requested completed with errors on {0} side", _currentSide);

            return result;
        }

        /// <summary>
        /// Takes the side's own BLE data and, for an encrypted stream, wraps it together with the
        /// broadcast code in the parser's encrypted LTV before validating it.
        /// </summary>
        private async Task<bool> StartStreamingForSide(AuracastStream auracastStream, HearingInstrumentSide side)
        {
            // Left or Right on the stream must be set for the side being requested.
            var bleData = (side == HearingInstrumentSide.Left) ? auracastStream.Left.BleData : auracastStream.Right.BleData;
            var auracastOperation = auracastStream.IsEncrypted ? AuracastParser.CreateEncryptedRequestLtv(bleData, auracastStream.BroadcastCode) : bleData;

            if(!AuracastParser.CheckStartStreamRequestData(auracastOperation))
                return false;

            // The request is the data behind one opcode byte, e.g. 5 bytes of data give a 6-byte
            // array {0x02, d0, d1, d2, d3, d4}.
            var startStreamingOperation = new byte[auracastOperation.Length + 1];
            startStreamingOperation[0] = 0x02; // Auracast opcode request for start streaming
            Buffer.BlockCopy(auracastOperation, 0, startStreamingOperation, 1, auracastOperation.Length);

            return await RequestAuracastOperationNoResponse(startStreamingOperation, side);
        }

        /// <summary>
        /// Order matters: busy check, then the expectation, then the write, then the wait. The
        /// expectation is set before the write because the reply can arrive while the property is
        /// still being set.
        /// </summary>
        private async Task<bool> RequestAuracastOperationWithResponse(byte[] auracastOperation, HearingInstrumentSide side, byte? responseOpcode = null, byte? successfulResponseValue = null)
        {
            Logger.Debug("Requesting Auracast operation with response {0} on {1} side", auracastOperation.ToValueString(), side);

            if (_requestsOngoing[(int)side])
            {
                Logger.Warn("Active Auracast request already ongoing on {0} side, request aborted", side);
                return false;
            }
            _requestsOngoing[(int)side] = true;

            UpdateRequestResponseParameters(auracastOperation[0], side, responseOpcode, successfulResponseValue);

            if (!SetAuracastOperation(auracastOperation, side))
            {
                _requestsOngoing[(int)side] = false;
                return false;
            }

            // The busy flag stays set across the whole wait, so the side accepts no other request
            // for up to five seconds.
            var response = await WaitForResponse(side);

            Logger.Debug("Request for Auracast operation with response {0} on {1} side completed with {2}", auracastOperation.ToValueString(), side, response ? "success" : "errors");
            _requestsOngoing[(int)side] = false;

            return response;
        }

        /// <summary>
        /// Runs on a thread-pool thread and reports true as soon as the property write did not
        /// throw; the instrument's reaction is not awaited.
        /// </summary>
        private async Task<bool> RequestAuracastOperationNoResponse(byte[] auracastOperation, HearingInstrumentSide side)
        {
            return await Task.Run(() =>
            {
                Logger.Debug("Requesting Auracast operation {0} on {1} side", auracastOperation.ToValueString(), side);

                if (_requestsOngoing[(int)side])
                {
                    Logger.Warn("Active Auracast request already ongoing on {0} side, request aborted", side);
                    return false;
                }
                _requestsOngoing[(int)side] = true;

                if (!SetAuracastOperation(auracastOperation, side))
                {
                    _requestsOngoing[(int)side] = false;
                    return false;
                }

                Logger.Debug("Request for Auracast operation {0} on {1} side completed", auracastOperation.ToValueString(), side);
                _requestsOngoing[(int)side] = false;

                return true; // No specific response defined, command acceptance is verified internally within this function.
            });
        }

        /// <summary>
        /// Records the array before writing the property so the change it raises is recognized as
        /// an echo by GuardAuracastOperationChanged. Any exception from the write is logged and
        /// turned into false.
        /// </summary>
        private bool SetAuracastOperation(byte[] auracastOperation, HearingInstrumentSide side)
        {
            try
            {
                _currentAuracastOperations[(int)side] = auracastOperation;
                _hearingModel.CurrentHearingSystem.GetHearingInstrumentForSide(side).AuracastOperation = auracastOperation;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to set Auracast operation {0} on {1} side", auracastOperation.ToValueString(), side);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Falls back to the request opcode when no response opcode is given or the given one is
        /// not a defined AuracastOpcode, e.g. a 0x09 request without a response opcode waits for
        /// 0x09.
        /// </summary>
        private void UpdateRequestResponseParameters(byte requestOpcode, HearingInstrumentSide side, byte? responseOpcode, byte? successfulResponseValue)
        {
            var expectdedOpcodeHasValue = responseOpcode != null && Enum.IsDefined(typeof(AuracastOpcode), responseOpcode);

            _expectedNotificationOpcodes[(int)side] = expectdedOpcodeHasValue ? responseOpcode.Value : requestOpcode;

            _expectedSuccessfulResponseValues[(int)side] = successfulResponseValue;

            if (_expectedSuccessfulResponseValues[(int)side] != null)
                Logger.Debug("A request response is expected with opcode {0} and value {1} on {2} side", _expectedNotificationOpcodes[(int)side].ToValueString(), _expectedSuccessfulResponseValues[(int)side].ToValueString(), side);
            else
                Logger.Debug("A request response is expected with opcode {0} on {1} side", _expectedNotificationOpcodes[(int)side].ToValueString(), side);
        }

        /// <summary>
        /// Blocks a thread-pool thread on the side's event for up to five seconds. The expectation
        /// is cleared on both outcomes so later notifications do not signal a request that has
        /// finished.
        /// </summary>
        private async Task<bool> WaitForResponse(HearingInstrumentSide side)
        {
            return await Task.Run(() =>
            {
                Logger.Trace("Waiting for notification event ({0}) on {1} side", _expectedNotificationOpcodes[(int)side].ToValueString(), side);

                if (_notificationEvents[(int)side].WaitOne(NotificationEventTimeout))
                {
                    Logger.Trace("Waited notification event received ({0}) on {1} side", _expectedNotificationOpcodes[(int)side].ToValueString(), side);
                    _expectedNotificationOpcodes[(int)side] = 0;
                    _expectedSuccessfulResponseValues[(int)side] = null;
                    return true;
                }

                Logger.Error("Waited notification event never received ({0}) on {1} side", _expectedNotificationOpcodes[(int)side].ToValueString(), side);
                _expectedNotificationOpcodes[(int)side] = 0;
                _expectedSuccessfulResponseValues[(int)side] = null;
                return false;
            });
        }

        /// <summary>
        /// Trace output only; prints the per-side BLE data of ActiveStream, or empty values when
        /// there is none.
        /// </summary>
        private void LogActiveStreamPayloads()
        {
            Logger.Trace("------------------------------------------");
            Logger.Trace("Active Auracast streaming payload:");
            Logger.Trace("Left:  {0}", ActiveStream?.Left?.BleData.ToValueString());
            Logger.Trace("Right: {0}", ActiveStream?.Right?.BleData.ToValueString());
            Logger.Trace("------------------------------------------");
        }

        /// <summary>
        /// Accepts a null stream and prints empty values for it; activeStream only changes the
        /// heading.
        /// </summary>
        private static void LogStream(AuracastStream auracastStream, bool activeStream = false)
        {
            Logger.Trace("------------------------------------------");
            if (activeStream)
            {
                Logger.Trace("Active Auracast stream:");
                Logger.Trace("-----------------------");
            }
            else
            {
                Logger.Trace("Found Auracast stream:");
                Logger.Trace("----------------------");
            }
            Logger.Trace("Name: {0}", auracastStream?.Name);
            Logger.Trace("IsSupported: {0}", auracastStream?.IsSupported);
            Logger.Trace("IsEncrypted: {0}", auracastStream?.IsEncrypted);
            Logger.Trace("ProgramInfo: {0}", auracastStream?.ProgramInfo);
            Logger.Trace("Language: {0}", auracastStream?.Language);
            Logger.Trace("SamplingsFrequency: {0}", auracastStream?.SamplingsFrequency);
            Logger.Trace("Rssi: {0}", auracastStream?.Rssi);
            Logger.Trace("Bluetooth Address: {0}", auracastStream?.BluetoothAddress.ToValueString());
            Logger.Trace("Right: {0}", auracastStream?.Right?.BleData.ToValueString());
            Logger.Trace("Left:  {0}", auracastStream?.Left?.BleData.ToValueString());
            Logger.Trace("------------------------------------------");
        }

        #region IDisposable

        // Use C# destructor syntax for finalization code.
        ~AuracastManager()
        {
            // The finalizer path passes false and so does nothing, because Dispose(bool) returns
            // early.
            Dispose(false);
        }

        /// <summary>
        /// Finalization is suppressed first, so the subscriptions are released only through this
        /// explicit call.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Only the explicit Dispose path ends the property subscriptions; an instance that is
        /// never disposed keeps receiving notifications through them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            DetachEventHandlers();
        }

        /// <summary>
        /// Either subscription can be null, since the constructor attaches handlers only when both
        /// instruments support Auracast.
        /// </summary>
        private void DetachEventHandlers()
        {
            _subscriptionLeftHi?.Dispose();
            _subscriptionRightHi?.Dispose();
        }

        #endregion

        #endregion
    }
}
