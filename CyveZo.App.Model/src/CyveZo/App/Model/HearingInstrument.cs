/*
 * Models one hearing instrument, one side of a pair, as seen by the app: its connection state,
 * battery, volumes, gain settings, program list and streaming status, with property-change
 * notifications and events for each change. Values arrive through internal setters and are written
 * back to the instrument through platform features fetched on demand from the connection manager's
 * binding for this instance; when no binding exists, those calls do nothing or fall back to local
 * persistence. The program list is indexed by ProgramIndex value, and the volume and gain setters
 * also record last-known values on the selected program, so that program must be valid before they
 * run. Snapshots capture program, volumes, gains and feature presets and are reapplied with the
 * program change first. In demo mode the public Set* methods drive the same setters that live
 * updates use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common;
using CyveZo.App.Accessory;
using Common.Extensions;
using Common.Logging;
using BLE.HI;
using BLE.HI.BaseTypes;
using BLE.HI.GN;
using Model.Accessories;
using StreamStatusType = BLE.HI.GN.StreamStatusType;
using CDFCloudAPI = CyveZo.XPlatform.CommonDataFormatAPI;
using Tracing = CyveZo.App.Tracing;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Persistence;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Helpers;

namespace Model
{
    public class HearingInstrument : NotifyPropertyChangedBase, IHearingInstrument
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<HearingInstrument>();

        /// <summary>
        /// Serialises WriteInstrumentName, so one caller's index selector write and name write are
        /// not interleaved with another caller's.
        /// </summary>
        private readonly AsyncLock _programNameLock = new AsyncLock();

        /// <summary>
        /// Shared by GetAutoStreamEnabled and SetAutoStreamEnabled, which each write the program
        /// name selector and then touch the automatic streaming feature; holding it keeps the other
        /// method from moving the selector between those two steps.
        /// </summary>
        private readonly AsyncLock _autoStreamLock = new AsyncLock();

        /// <summary>
        /// Held by RemoveBondedStreamer across its selector write and the streamer deletion that
        /// depends on it.
        /// </summary>
        private readonly AsyncLock _removeStreamerLock = new AsyncLock();

        #region Fields

        private const string DefaultUUID = "";
        /// <summary>
        /// The default battery level equals BatteryLevelFullThreshold (both 10), so a freshly
        /// created or reset instrument reads as full on the level-based path of IsBatteryFull.
        /// </summary>
        private const byte DefaultBatteryLevel = 10;
        private const HIBatteryChargerState DefaultBatteryChargingState = HIBatteryChargerState.NotCharging;
        private const HILLBondState DefaultLinkLayerBondState = HILLBondState.Unbonded;
        private const uint DefaultAvailableProgramsVersion = 0;
        private const ulong DefaultLastFittedId = 0;
        private const ProgramIndex DefaultSelectedProgramIndex = ProgramIndex.P1;
        private const HIMixInState DefaultMixInState = HIMixInState.NoMixIn;
        private const bool DefaultIsStreamingAudio = false;
        private const bool DefaultSatisfyActivated = false;
        /// <summary>
        /// 0x7fff is the reset value of SatisfyProgress and also a bound: OngoingSatisfy needs
        /// progress below it, and SanityCheck rejects anything above it.
        /// </summary>
        private const ushort DefaultSatisfyProgress = 0x7fff;
        private const bool DefaultGainInfoEnabled = true;
        private const HearingInstrumentMelody DefaultMelody = HearingInstrumentMelody.Idle;
        private const HearingInstrumentLed DefaultLed = HearingInstrumentLed.Idle;
        /// <summary>
        /// A level at or above 0x0A counts as full on the level-based path. A level at or below 5
        /// counts as low for non-rechargeable cells, and at or below 2 for rechargeable ones (see
        /// BatteryLowLevelThreshold).
        /// </summary>
        private const byte BatteryLevelFullThreshold = 0x0A;
        private const byte NonRechargeableBatteryLowLevelThreshold = 0x05;
        private const byte RechargeableBatteryLowLevelThreshold = 0x02;

        /// <summary>
        /// Set by the Side setter; until then LogIdentifier reports "Unknown".
        /// </summary>
        private bool _sideDetermined = false;
        private bool _isBatchUpdating = false;
        private HearingInstrumentSide _side;
        private HearingInstrumentState _state;
        private ulong _lastFittedId;
        private HIMixInState _mixInState;
        private bool _isDeviceConnected;
        private StreamStatusType _streamStatusType;
        private uint _availableProgramsVersion;
        private ProgramIndex _selectedProgramIndex;
        /// <summary>
        /// Nesting depth of OngoingProgramChange = true calls; only the 0 to 1 and 1 to 0
        /// transitions raise the initiated and completed events.
        /// </summary>
        private int _ongoingProgramCounter;
        /// <summary>
        /// Selected index captured when a program change starts, later passed as the old index to
        /// ProgramChangeCompleted.
        /// </summary>
        private ProgramIndex _programChangeStartIndex;
        private bool _ongoingProgramChange;
        private int _currentStreamSourceSlotIndex;
        private bool _isInMaintenance;
        private bool _isInCharger;
        /// <summary>
        /// Fraction in 0..1, only reported while State is Connecting, and never lowered by the
        /// ConnectingProgress setter.
        /// </summary>
        private double _connectingProgress;
        private bool _sealingStatus;
        private bool _isRemoteControlPaired;
        private HIBatteryChargerState _batteryChargingState;
        /// <summary>
        /// True only for the duration of SetGainInfo(..., false), so the GainInfo setter skips its
        /// VolumeChange melody.
        /// </summary>
        private bool _suppressGainInfoMelody;
        private GainInfo _gainInfo;
        private bool _isBTBPaired;
        private bool _fittingChanged;
        private bool _changeProgramTapFeatureEnabled;
        private bool _answerCallsTapFeatureEnabled;
        private bool _changeProgramTapFeatureAvailable;
        private bool _answerCallsTapFeatureAvailable;

        public ObservableCollection<StreamSource> StreamSources { get; set; } = new ObservableCollection<StreamSource>();

        public event EventHandler<StreamSourceAddedEventArgs> StreamSourceAdded;

        public event EventHandler<AllStreamSourcesUpdatedEventArgs> AllStreamSourcesUpdated;

        /// <summary>
        /// Adds the source before raising StreamSourceAdded, so handlers already find it in
        /// StreamSources.
        /// </summary>
        public void AddStreamingSource(StreamSource addedStreamSource)
        {
            StreamSources.Add(addedStreamSource);
            Logger.Trace("{0}: Raising StreamSourceAdded event", LogIdentifier());
            StreamSourceAdded?.Invoke(this, new StreamSourceAddedEventArgs(addedStreamSource));
        }

        /// <summary>
        /// Serialized program list. Its position equals the ProgramIndex value, which
        /// GetProgramForIndex and SelectedProgram rely on when indexing by the enum's number.
        /// </summary>
        [JsonProperty]
        private List<Program> allPrograms;
        private bool isStreamingAudio;
        private bool satisfyActivated;

        // Internal for testing purposes
        internal bool OngoingGainInfoAlignment = false;

        private string _uuid = DefaultUUID;
        private byte _batteryLevel = DefaultBatteryLevel;
        /// <summary>
        /// The Info getter and setter clone this object, so it is never shared with callers.
        /// </summary>
        private HearingInstrumentInfo _info = HearingInstrumentInfo.Default();
        private Volume _deviceVolume = Volume.Default();
        private Volume _microphoneVolume = Volume.Default();
        private Volume _defaultDeviceVolume = Volume.Default();
        private Volume _defaultMicrophoneVolume = Volume.Default();
        private HILLBondState _bondState = DefaultLinkLayerBondState;
        private ushort _satisfyProgress = DefaultSatisfyProgress;
        private bool _gainInfoEnabled = DefaultGainInfoEnabled;
        private FactoryResetState _factoryResetState;

        private HearingInstrumentMelody melody;
        private ActiveVentState _activeVent;
        private bool _hasActiveVent;
        private bool _enableStickyVolumeControl;
        private HearingInstrumentLed led;
        private bool isRFTEnabled;
        private bool isRFUEnabled;
        private bool gettingDeviceHistoryRecord;
        private bool applyingRemoteFineTuningPackage;

        private Place lastKnownLocation;

        /// <summary>
        /// 32 category slots indexed by program or stream slot; HasStreamerMixedIn checks bounds
        /// against this size, and ApplyAvailablePrograms reads it per bit.
        /// </summary>
        public ProgramCategory[] ProgramCategoryArray { get; set; } = new ProgramCategory[32];

        private byte[] _receiverInEar;
        private bool _isReceiverInEarSupported;

        private List<SupportedFeatures> _supportedFeatures = new List<SupportedFeatures>();

        private byte[] _auracastOperation;

        #endregion

        #region Events

        public event ProgramChangeInitiated ProgramChangeInitiated;

        public event ProgramChangeCompleted ProgramChangeCompleted;

        public event ConnectionProgressChanged ConnectionProgressChanged;

        public event BatteryLowMelodyPlayed BatteryLowMelodyPlayed;

        public event ProgramCategoriesUpdated ProgramCategoriesUpdated;

        /// <summary>
        /// Averages RSSI over HearingGlobals.RSSISizeOfMovingAverage samples. An average of 0 is
        /// read by RSSI as no data, and the average is cleared on connect, on leaving Connected,
        /// and when the first subscriber attaches or the last one leaves.
        /// </summary>
        private MovingAverage rssiMovingAverage = new MovingAverage(HearingGlobals.RSSISizeOfMovingAverage);

        #endregion

        #region Construction

        public HearingInstrument(HearingInstrumentSide side)
        {
            Logger.Trace("HearingInstrument Constructor Side: {0}", side);

            // Side is assigned before InitialisePrograms because each new Program receives it;
            // listeners are attached only once the list exists.
            Side = side;
            lastKnownLocation = Place.Default();

            InitialisePrograms();
            SetProgramPropertyChangedListeners();
        }

        /// <summary>
        /// Leaves allPrograms unset; the deserializer fills it, and OnDeserialized then completes
        /// the setup that the side constructor performs.
        /// </summary>
        [JsonConstructor]
        public HearingInstrument()
        {
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext streamingContext)
        {
            // Pads short stored lists before anything indexes them, then rebinds each program to
            // this owner. It then builds feature descriptors for StdFeaturesPrograms, which reads
            // Info, already restored at this point, and finally attaches the change listeners.
            InspectAndAdaptPrograms();

            foreach (Program program in allPrograms)
            {
                program.OwnerHI = this;
            }

            foreach (var program in StdFeaturesPrograms.Cast<Program>())
            {
                program.InitialiseFeatureDescriptors();
            }

            SetProgramPropertyChangedListeners();
        }

        // Internal methods
        public bool SanityCheck()
        {
            // Returns false at the first failing rule: empty UUID, failing Info check, program
            // list missing or not exactly NbOfHearingInstrumentPrograms long, any failing program,
            // no fitted or no available program, a default microphone or device volume at 0 or
            // muted, or satisfy progress above 0x7fff.
            if (string.IsNullOrEmpty(_uuid))
            {
                return false;
            }

            if (!_info.SanityCheck())
            {
                return false;
            }

            if (allPrograms == null || allPrograms.Count != HearingGlobals.NbOfHearingInstrumentPrograms)
            {
                return false;
            }

            foreach (var program in allPrograms)
            {
                if (!program.SanityCheck())
                {
                    return false;
                }
            }

            if (FittedPrograms.Count == 0 || AvailablePrograms.Count == 0)
            {
                return false;
            }

            if (_defaultMicrophoneVolume.CurrentVolume == 0 || _defaultMicrophoneVolume.Muted || _defaultDeviceVolume.CurrentVolume == 0 || _defaultDeviceVolume.Muted)
            {
                return false;
            }

            if (_satisfyProgress > 0x7fff)
            {
                return false;
            }

            return true;
        }

        #endregion

        internal bool DemoMode { get; set; }

        internal void RaiseDerivedPropertyChanged(string propertyName)
        {
            // Lets other model code raise a notification for a property whose value is derived
            // from state changed elsewhere.
            RaisePropertyChanged(propertyName);
        }

        protected override ILogger Log()
        {
            return Logger;
        }

        protected override string LogIdentifier()
        {
            // Prefix for log lines, which stays "Unknown" until Side has been assigned.
            if (!_sideDetermined)
            {
                return "Unknown";
            }
            return Side.ToString();
        }

        #region Private methods

        private void ProgramPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var program = sender as IProgram;
            // Only the BTB program's fitted and availability changes are forwarded as list
            // notifications; the same changes on other programs are not re-raised here.
            if (e.PropertyName == "IsFitted" && program != null && program.Index == ProgramIndex.BTB)
            {
                RaisePropertyChanged(() => FittedPrograms);
                RaisePropertyChanged(() => FittedAutoPrograms);
            }
            else if (e.PropertyName == "IsAvailable" && program != null && program.Index == ProgramIndex.BTB)
            {
                RaisePropertyChanged(() => AvailablePrograms);
            }
        }

        // Called when it is determined that 
        // we are now talking with a new HI (new UUID)
        internal void Reset()
        {
            // Returns every connection-derived field to its default by writing the backing fields
            // directly. No notifications fire except for State, when it was not already NotUsed,
            // and for ReceiverInEar through its own setter. Side, FittingData, Name,
            // SupportedHIFeatures, StreamSources and ProgramCategoryArray are left as they are,
            // and each program is reset in turn.
            Logger.Trace("{0}: Reset", LogIdentifier());

            _uuid = DefaultUUID;
            // Captured before the overwrite so the single notification at the end fires only on an
            // actual change.
            bool stateChanged = _state != HearingInstrumentState.NotUsed;
            _state = HearingInstrumentState.NotUsed;
            _info = HearingInstrumentInfo.Default();
            _batteryLevel = DefaultBatteryLevel;
            _batteryChargingState = DefaultBatteryChargingState;
            _bondState = DefaultLinkLayerBondState;
            _availableProgramsVersion = DefaultAvailableProgramsVersion;
            _lastFittedId = DefaultLastFittedId;
            _selectedProgramIndex = DefaultSelectedProgramIndex;
            _defaultMicrophoneVolume = Volume.Default();
            _defaultDeviceVolume = Volume.Default();
            _microphoneVolume = Volume.Default();
            _deviceVolume = Volume.Default();

            _isDeviceConnected = false;
            _mixInState = DefaultMixInState;
            isStreamingAudio = DefaultIsStreamingAudio;
            _isRemoteControlPaired = false;
            _isBTBPaired = false;
            satisfyActivated = DefaultSatisfyActivated;
            _satisfyProgress = DefaultSatisfyProgress;
            _gainInfoEnabled = DefaultGainInfoEnabled;
            _gainInfo = null;
            melody = DefaultMelody;
            led = DefaultLed;
            isRFTEnabled = false;
            isRFUEnabled = false;

            // Setting default location information.
            lastKnownLocation = Place.Default();

            rssiMovingAverage.Reset();

            _ongoingProgramChange = false;
            _suppressGainInfoMelody = false;
            OngoingGainInfoAlignment = false;
            gettingDeviceHistoryRecord = false;
            applyingRemoteFineTuningPackage = false;
            _isReceiverInEarSupported = false;
            ReceiverInEar = null;

            foreach (Program program in allPrograms)
            {
                program.Reset();
            }

            if (stateChanged)
            {
                RaisePropertyChanged(() => State);
            }
        }

        #endregion

        #region Properties

        [JsonIgnore]
        public HearingSystem Owner { get; set; }

        [JsonProperty]
        public string UUID
        {
            get { return _uuid; }
            internal set
            {
                // Replacing a known UUID with a different one resets all state first; for example,
                // going from "A" to "B" resets, while filling an empty UUID or assigning the same
                // value keeps the state.
                if (!string.IsNullOrEmpty(_uuid) && _uuid != value)
                {
                    Reset();
                }
                SetProperty(ref _uuid, value);
            }
        }

        [JsonProperty]
        public byte[] FittingData { get; internal set; }

        [JsonIgnore]
        public bool IsBatchUpdating
        {
            get { return _isBatchUpdating; }
            set { SetProperty(ref _isBatchUpdating, value); }
        }

        [JsonProperty]
        public HearingInstrumentSide Side
        {
            get { return _side; }
            private set
            {
                // Marks the side as known even when the value equals the current one.
                _sideDetermined = true;
                SetProperty(ref _side, value);
            }
        }

        [JsonIgnore]
        public HearingInstrumentState State
        {
            get { return _state; }
            internal set
            {
                Logger.Trace("{0}: SetState: {1}", LogIdentifier(), value);
                if (value != _state)
                {
                    // RSSI history is cleared, and the empty reading pushed to subscribers, when a
                    // connection attempt starts from NotUsed or Paired and when leaving Connected
                    // for any other state.
                    if ((_state == HearingInstrumentState.NotUsed || _state == HearingInstrumentState.Paired) && value == HearingInstrumentState.Connecting
                        || _state == HearingInstrumentState.Connected && value != HearingInstrumentState.Connected)
                    {
                        rssiMovingAverage.Reset();
                        OnRSSIUpdated(RSSI);
                    }

                    if (_state == HearingInstrumentState.NotUsed || _state == HearingInstrumentState.Paired)
                    {
                        if (value == HearingInstrumentState.Connecting)
                        {
                            // Going from Paired/NotUsed to Connecting marks the start of the connection
                            // progress. We intentionally skip setting 0 so the bar is visible but
                            // immediately empty.
                            _connectingProgress = 0.001;
                            // Only this transition clears the fitting-changed and program-change
                            // flags and resets each program's remembered volumes; entering
                            // Connecting from any other state keeps them and keeps the previous
                            // progress value.
                            _fittingChanged = false;
                            _ongoingProgramChange = false;

                            foreach (var program in AllPrograms.Cast<Program>())
                            {
                                program.ResetLastKnownVolumes();
                            }
                        }
                    }

                    // State is stored before the notifications, so ConnectingProgress and
                    // IsDeviceConnected, both derived from it, already report the new value.
                    _state = value;
                    RaisePropertyChanged(() => State);
                    RaisePropertyChanged(() => ConnectingProgress);
                    RaisePropertyChanged(() => IsDeviceConnected);
                }
                else
                {
                    Logger.Trace(" - Ignored (state not changed)");
                }
            }
        }

        [JsonIgnore]
        public bool IsInUse
        {
            get { return State != HearingInstrumentState.NotUsed; }
        }

        [JsonIgnore]
        public double ConnectingProgress
        {
            get
            {
                // Derived from State: the stored fraction while Connecting, 1 once Connected, and
                // 0 in every other state.
                if (_state == HearingInstrumentState.Connecting)
                {
                    return _connectingProgress;
                }
                else if (_state == HearingInstrumentState.Connected)
                {
                    return 1;
                }
                return 0;
            }
            internal set
            {
                // Input is clamped to 0..1 and never allowed below the stored value; for example,
                // with 0.4 stored, an input of 0.3 keeps 0.4 and an input of 1.7 becomes 1. The
                // value is stored only while Connecting, but ConnectionProgressChanged is raised
                // on every call.
                value = value.Clamp(0, 1);
                if (value < _connectingProgress)
                {
                    value = _connectingProgress;
                }
                if (_state == HearingInstrumentState.Connecting)
                {
                    SetProperty(ref _connectingProgress, value);
                }
                
                ConnectionProgressChanged?.Invoke(this);
                
            }
        }

        [JsonIgnore]
        public RSSIInfo RSSI
        {
            get
            {
                // An average of 0 is taken as no samples, and a default reading is returned; in
                // demo mode a connected instrument then reports full signal for both current and
                // averaged values.
                int movAvg = rssiMovingAverage.Average;
                if (movAvg == 0)
                {
                    var noData = RSSIInfo.Default();
                    if (DemoMode && State == HearingInstrumentState.Connected)
                    {
                        noData.CurrentValuedB = HearingGlobals.RSSIFullSignalInDb;
                        noData.MovingAveragedB = HearingGlobals.RSSIFullSignalInDb;
                    }
                    return noData;
                }   
                else
                {
                    return new RSSIInfo(rssiMovingAverage.LatestValue, movAvg);
                }
            }
        }

        [JsonProperty]
        public HearingInstrumentInfo Info
        {
            // Returns and stores clones, so a changed returned object has no effect until it is
            // assigned back, as SetRechargeableStatus does.
            get { return _info.Clone(); }
            internal set { SetProperty(ref _info, value.Clone()); }
        }

        [JsonIgnore]
        public byte BatteryLevel
        {
            get { return _batteryLevel; }
            internal set { SetProperty(ref _batteryLevel, value); }
        }

        [JsonIgnore]
        public byte BatteryLowLevelThreshold
        {
            get
            {
                // A BAT45 battery (BatteryChargingSupported) selects the rechargeable threshold of
                // 2, otherwise 5; for example, level 4 is low for a non-rechargeable cell but not
                // for a rechargeable one.
                return BatteryChargingSupported ? RechargeableBatteryLowLevelThreshold : NonRechargeableBatteryLowLevelThreshold;
            }
        }

        [JsonIgnore]
        public bool IsBatteryLevelLow
        {
            get
            {
                return BatteryLevel <= BatteryLowLevelThreshold;
            }
        }

        [JsonIgnore]
        public bool IsBatteryFull
        {
            get
            {
                // Instruments on the new charging interface report full through the maintenance
                // flag; all others compare the level, so the default level of 10 already counts as
                // full.
                return IsSupportingNewChargingInterface ? BatteryInMaintenance : _batteryLevel >= BatteryLevelFullThreshold; ;
            }
        }

        private bool IsSupportingNewChargingInterface
        {
            get
            {
                // True only for D2 instruments with BAT45 cells in the ITC, ITE, MIH or CIC form
                // factors.
                var isD2 = _info.IsD2;
                var isRechargeableSize = _info.ProductInfo.BatterySize == ProductInformationBatterySize.BAT45;
                var formFactorsSupported = _info.ProductInfo.FormFactor == ProductInformationFormFactor.ITC
                                      || _info.ProductInfo.FormFactor == ProductInformationFormFactor.ITE
                                      || _info.ProductInfo.FormFactor == ProductInformationFormFactor.MIH
                                      || _info.ProductInfo.FormFactor == ProductInformationFormFactor.CIC;

                return isD2 && isRechargeableSize && formFactorsSupported;

            }
        }

        [JsonIgnore]
        public bool BatteryChargingSupported
        {
            // Reads through the cloned Info; only the BAT45 battery size counts as chargeable.
            get { return Info.ProductInfo.BatterySize == ProductInformationBatterySize.BAT45; }
        }

        [JsonIgnore]
        public HIBatteryChargerState BatteryChargerState
        {
            get { return _batteryChargingState; }
            internal set { SetProperty(ref _batteryChargingState, value); }
        }

        [JsonIgnore]
        public bool InCharger
        {
            get { return _isInCharger; }
            internal set { SetProperty(ref _isInCharger, value); }
        }
	
        [JsonIgnore]
        public bool BatteryInMaintenance
        {
            get { return _isInMaintenance; }
            // IsBatteryFull depends on this flag, so its notification is raised only when the
            // value really changed.
            internal set { if (SetProperty(ref _isInMaintenance, value)) RaisePropertyChanged(() => IsBatteryFull); }
        }

        [JsonIgnore]
        public HILLBondState LLBondState
        {
            get { return _bondState; }
            internal set { SetProperty(ref _bondState, value); }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> AllPrograms
        {
            get
            {
                // Returns the live list typed as read-only. The filtered lists below are new
                // copies built on each read, so they do not follow later changes.
                return allPrograms;
            }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> ManualPrograms
        {
            get { return allPrograms.Where(p => p.IsManualProgram).ToList(); }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> StreamingPrograms
        {
            get { return allPrograms.Where(p => p.IsStreamingProgram).ToList(); }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> AutoPrograms
        {
            get { return allPrograms.Where(p => p.IsAutoProgram).ToList(); }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> StdFeaturesPrograms
        {
            // Manual programs are always included; AutoPhone and streaming programs are included
            // only on the Dooku platform or later.
            get { return allPrograms.Where(p => p.IsManualProgram || (Info.ProductInfo.Platform >= ProductInformationPlatform.Dooku && (p.Index == ProgramIndex.AutoPhone || p.IsStreamingProgram))).ToList(); }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> FittedPrograms
        {
            get { return allPrograms.Where(p => p.IsFitted).ToList(); }
        }

        /// <summary>
        /// Gets the number of fitted manual programs, not counting auto-DAI
        /// </summary>
        [JsonIgnore]
        public byte NbOfFittedManualPrograms
        {
            get { return (byte)ManualPrograms.Count(p => p.IsFitted); }
        }

        [JsonIgnore]
        public bool HasAutoDAIManualProgram
        {
            // Looks at the last fitted manual program; Last throws InvalidOperationException when
            // no manual program is fitted.
            get { return ManualPrograms.Last(p => p.IsFitted).IsAutoDAIManualProgram; }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> FittedAutoPrograms
        {
            get { return AutoPrograms.Where(p => p.IsFitted).ToList(); }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> AvailablePrograms
        {
            get { return allPrograms.Where(p => p.IsAvailable).ToList(); }
        }

        public IProgram GetProgramForIndex(ProgramIndex programIndex)
        {
            // Indexes by the enum's numeric value, so the list order set in InitialisePrograms
            // must be kept; an index past the end throws ArgumentOutOfRangeException.
            return allPrograms[(byte)programIndex];
        }

        [JsonIgnore]
        public IProgram SelectedProgram
        {
            get { return allPrograms[(byte)SelectedProgramIndex]; }
        }

        public IProgram GetSelectedProgram() => SelectedProgram;

        /// <summary>
        /// Set from the receiver type once the instrument is bound.
        /// </summary>
        [JsonIgnore]
        public bool HasActiveVent
        {
            get { return _hasActiveVent; }
            set { SetProperty(ref _hasActiveVent, value); }
        }

        /// <summary>
        /// Kept in step with the instrument by HIActiveVentPipe.
        /// </summary>
        [JsonIgnore]
        public ActiveVentState ActiveVent
        {
            get { return _activeVent; }
            set { SetProperty(ref _activeVent, value); }
        }

        /// <summary>
        /// Kept in step with the instrument by HIEnableStickyVCPipe.
        /// </summary>
        [JsonIgnore]
        public bool EnableStickyVolumeControl
        {
            get { return _enableStickyVolumeControl; }
            set { SetProperty(ref _enableStickyVolumeControl, value); }
        }

        public bool IsSelectedProgramAtFittedValues()
        {
            // Fitted values mean the gain equals the Info-based default and the selected program
            // reports no changed features.
            if (GainInfo != GainInfoDefault())
            {
                return false;
            }

            if (((Program)SelectedProgram).AnyChangedFeatures())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With BiCros enabled, a transmitter-mode instrument needs the other side connected, and
        /// any other BiCros instrument needs itself connected; without BiCros the check always
        /// passes.
        /// </summary>
        private bool ShouldResetIfNotBiCrossOrIsBiCrossAndReceiverConnected()
            => this.SupportedHIFeatures.Contains(SupportedFeatures.BiCrosEnabled)
                ? (this.SupportedHIFeatures.Contains(SupportedFeatures.BiCrosTransmitterMode)
                    ? this.OtherSide.State == HearingInstrumentState.Connected
                    : this.State == HearingInstrumentState.Connected)
                : true;

        public void ResetSelectedProgramToFittedValues(bool playMelody = true)
        {
            Logger.Trace("{0}: ResetSelectedProgramToFittedValues", LogIdentifier());
            // Does nothing unless Connected. Gain, sound enhancer features (subject to the BiCros
            // check) and tinnitus manager features are each reset without a melody of their own.
            // One VolumeChange melody is played at the end if anything changed and playMelody is
            // set.
            if(State == HearingInstrumentState.Connected)
            { 
                bool somethingChanged = false;

                // EndUpdating sits in finally, so the BeginUpdating and EndUpdating pair stays
                // balanced if a reset throws.
                BeginUpdating();
                try
                {
                    var defaultGainInfo = GainInfoDefault();
                    if (GainInfo != defaultGainInfo)
                    {
                        SetGainInfo(defaultGainInfo, false);
                        somethingChanged = true;
                    }

                    var program = (Program)SelectedProgram;
                    if (program.AnyChangedSoundEnhancerFeatures() && ShouldResetIfNotBiCrossOrIsBiCrossAndReceiverConnected())
                    {
                        program.ResetSoundEnhancerFeatures(false);
                        somethingChanged = true;
                    }

                    if (program.AnyChangedTinnitusManagerFeatures())
                    {
                        program.ResetTinnitusManagerFeatures(false);
                        somethingChanged = true;
                    }

                    if (somethingChanged && playMelody)
                    {
                        Melody = HearingInstrumentMelody.VolumeChange;
                    }
                }
                finally
                {
                    EndUpdating();
                }
            }
        }

        // Get array of all native environment ids from all 7 programs:
        public uint[] GetNativeEnvironmentIdsArray()
        {
            // Array indexes are:
            // 0-3: Programs 1-4
            // 4: AUTO/Phone
            // 5: STRM_A
            // 6: BTB
            uint[] nativeIDsArray = new uint[7];

            // Manual programs fill the slots from 0 by list position; slots 4 to 6 are then taken
            // from the fixed program indexes listed above.
            for (int i = 0; i < HearingGlobals.NbOfHearingInstrumentManualPrograms; i++)
            {
                nativeIDsArray[i] = allPrograms[i].NativeEnvironmentId;
            }

            nativeIDsArray[4] = GetProgramForIndex(ProgramIndex.AutoPhone).NativeEnvironmentId;
            nativeIDsArray[5] = GetProgramForIndex(ProgramIndex.StreamerA).NativeEnvironmentId;
            nativeIDsArray[6] = GetProgramForIndex(ProgramIndex.BTB).NativeEnvironmentId;

            return nativeIDsArray;
        }

        public byte[] GetAllStdFeaturesArray()
        {
            // The feature count comes from the first program. 9 features mean 9 program slots;
            // otherwise the manual program count is used. Each program whose index is below that
            // count copies its features to offset index × count; for example, with 9 features,
            // program 2 fills bytes 18 to 26 of an 81-byte array. A program without
            // StandardFeatures contributes defaults, and slots with no matching program stay zero.
            byte numberOfStdFeatures = ((Program) AllPrograms[0]).StandardFeatures.NbOfStandardFeatures;

            int numberOfManualPrograms = 0;
            if (numberOfStdFeatures == 9)
            {
                numberOfManualPrograms = 9;
            }
            else
            {
                numberOfManualPrograms = HearingGlobals.NbOfHearingInstrumentManualPrograms;
            };

            byte[] stdFeaturesArray = new byte[numberOfManualPrograms * numberOfStdFeatures];

            foreach (var program in AllPrograms.Cast<Program>())
            {
                if ( (int) program.Index < numberOfManualPrograms)
                {
                    var programStdFeatures = program.StandardFeatures;
                    if (programStdFeatures == null)
                    {
                        programStdFeatures = StandardFeatures.Default(numberOfStdFeatures);
                    }
                    Array.Copy(programStdFeatures.StandardFeaturesBLE.StandardFeaturesArray, 0, stdFeaturesArray, (int) program.Index * numberOfStdFeatures, (int) numberOfStdFeatures);
                }
            }

            return stdFeaturesArray;
        }

        internal void SetRSSI(int rssiValue)
        {
            int latestValue = rssiValue;

            // Readings of 0 or below RSSINoSignalInDb are stored as RSSINoSignalInDb, and readings
            // above RSSIFullSignalInDb are stored as that ceiling, keeping the average between the
            // two bounds. The log line still shows the raw reading.
            if ((rssiValue == 0) || (rssiValue < HearingGlobals.RSSINoSignalInDb))
            {
                latestValue = HearingGlobals.RSSINoSignalInDb;
            }
            else if (rssiValue > HearingGlobals.RSSIFullSignalInDb)
            {
                latestValue = HearingGlobals.RSSIFullSignalInDb;
            }

            rssiMovingAverage.AddValue(latestValue);

            Logger.Trace("{0}: SetRSSI: {1}dB MovingAverage={2}", LogIdentifier(), rssiValue, rssiMovingAverage);

            // Subscribers get the updated current and averaged values after every sample.
            OnRSSIUpdated(RSSI);
        }

        // Subscription mechanism
        private event EventHandler<RSSIUpdatedEventArgs> rssiUpdated;

        public event EventHandler<RSSIUpdatedEventArgs> RSSIUpdated
        {
            add
            {
                var changed = false;
                // For the first subscriber, old samples are dropped and the empty reading is
                // pushed right after subscribing, so the new handler starts from no data.
                if (rssiUpdated == null)
                {
                    rssiMovingAverage.Reset();
                    changed = true;
                }
                rssiUpdated += value;
                // The count is recomputed from the invocation list; its setter raises
                // RSSISubscriberCountChanged.
                RSSISubscriberCount = (uint)rssiUpdated.GetInvocationList().Length;
                Logger.Trace("{0}: RSSISubscriberAdded Count: {1}", LogIdentifier(), RSSISubscriberCount);

                if (changed)
                {
                    OnRSSIUpdated(RSSI);
                }
            }
            remove
            {
                rssiUpdated -= value;
                RSSISubscriberCount = (uint)(rssiUpdated?.GetInvocationList().Length ?? 0);
                Logger.Trace("{0}: RSSISubscriberRemoved Count: {1}", LogIdentifier(), RSSISubscriberCount);

                // Once the last subscriber is gone, samples are dropped so the next subscriber
                // does not see stale values.
                if (rssiUpdated == null)
                {
                    rssiMovingAverage.Reset();
                }
            }
        }

        private void OnRSSIUpdated(RSSIInfo rssiInfo)
        {
            rssiUpdated?.Invoke(this, new RSSIUpdatedEventArgs(rssiInfo));
        }

        private uint rssiSubscriberCount;

        internal uint RSSISubscriberCount
        {
            get { return rssiSubscriberCount; }
            // Raises RSSISubscriberCountChanged on every assignment, even when the count is
            // unchanged.
            set
            {
                rssiSubscriberCount = value;
                OnRSSISubscriberCountChanged();
            }
        }

        internal event EventHandler RSSISubscriberCountChanged;

        private void OnRSSISubscriberCountChanged()
        {
            RSSISubscriberCountChanged?.Invoke(this, EventArgs.Empty);
        }

        public byte[] PatientConsentData { get; set; }

        /// <summary>
        /// The accessors ignore handlers, so subscribing has no effect; GetAllGainDataArrayAsync
        /// reads the platform feature directly. The same holds for the three similar events below.
        /// </summary>
        public event GetAllGainDataArrayAsync OnGetAllGainDataArrayAsync
        {
            add { }
            remove { }
        }

        public async Task<byte[]> GetAllGainDataArrayAsync()
        {
            // Null when no platform binding is available; otherwise the result of reading all gain
            // data.
            var gainData = await GetPlatformFeature<GNAllGainData>();
            return gainData == null ? null : await gainData.Read();
        }

        public event GetADLInfoAsync OnGetADLInfoAsync
        {
            add { }
            remove { }
        }

        public async Task<ADLInfo> GetADLInfoAsync()
        {
            // Starts from a default ADLInfo and fills data and timestamp only when the feature is
            // available, so callers never get null.
            var adlInfo = ADLInfo.Default();
            var adl = await GetPlatformFeature<GNReadADL>();
            if (adl != null)
            {
                adlInfo.ADLData = await adl.Read();
                adlInfo.Timestamp = adl.Timestamp;
            }
            return adlInfo;
        }

        public event GetChallengeResponseAsync OnGetChallengeResponseAsync
        {
            add { }
            remove { }
        }

        public async Task<byte[]> GetChallengeResponseAsync(byte[] challenge)
        {
            // A null challenge throws before any platform access; a missing platform yields null.
            if (challenge == null)
            {
                throw new ArgumentNullException("challenge");
            }
            var cloudLogin = await GetPlatformFeature<GNCloudLogin>();
            return cloudLogin == null ? null : await cloudLogin.Challenge(challenge);
        }

        public event GetDeviceHistoryRecordAsync OnGetDeviceHistoryRecordAsync
        {
            add { }
            remove { }
        }

        public async Task<byte[]> GetDeviceHistoryRecordAsync(byte[] challenge)
        {
            if (challenge == null)
            {
                throw new ArgumentNullException("challenge");
            }

            try
            {
                // The flag is true for the whole read and cleared in finally, including when the
                // feature is missing or the read throws.
                GettingDeviceHistoryRecord = true;
                var deviceHistoryRecord = await GetPlatformFeature<GNDHR>();
                return deviceHistoryRecord == null ? null : await deviceHistoryRecord.GetDHR(challenge);
            }
            finally
            {
                GettingDeviceHistoryRecord = false;
            }
        }

        public event ApplyRemoteFineTuningPackageAsync OnApplyRemoteFineTuningPackageAsync;

        public async Task ApplyRemoteFineTuningPackageAsync(RemoteFineTuningPackageData remoteFineTuningPackageData, IProgress<double> progressObserver = null, CancellationToken? token = null)
        {
            // Both package fields are Base64-decoded before any check. A package with FDIVersion
            // is applied only when RftPackageChecker accepts it and otherwise throws
            // InvalidOperationException; without FDIVersion, the check is skipped with a warning
            // and the package is still applied.
            var rftInitialAuthenticationPackage = ConversionHelpers.GetBytesFromBase64EncodedString(remoteFineTuningPackageData.RFTInitialAuthenticationPackage);
            var encryptedFittingBlock = ConversionHelpers.GetBytesFromBase64EncodedString(remoteFineTuningPackageData.PayLoadContent);

            if ((remoteFineTuningPackageData.FDIVersion != null))
            {
                var verifiedAfterMajorVersionCheck = RftPackageChecker.CanApplyRft(this, remoteFineTuningPackageData);
                if (!verifiedAfterMajorVersionCheck)
                {
                    throw new InvalidOperationException("RFT Major version is different");
                }

                Logger.Trace("RFT is verified OK.");
            }
            else
            {
                Logger.Warn("Can't verify FDI version because FDI is null on the RemoteFineTuningPackageData.");
            }
            await ApplyRemoteFineTuningPackageAsync(rftInitialAuthenticationPackage, encryptedFittingBlock, progressObserver, token);
        }

        [Obsolete("Use ApplyRemoteFineTuningPackageAsync(RemoteFineTuningPackageData remoteFineTuningPackageData, IProgress<double> progressObserver = null, CancellationToken? token = null) instead.")]
        public async Task ApplyRemoteFineTuningPackageAsync(byte[] rftInitialAuthenticationPackage, byte[] encryptedFittingBlock, IProgress<double> progressObserver = null, CancellationToken? token = null)
        {
            if (rftInitialAuthenticationPackage == null)
            {
                throw new ArgumentNullException("rftInitialAuthenticationPackage");
            }

            if (encryptedFittingBlock == null)
            {
                throw new ArgumentNullException("encryptedFittingBlock");
            }

            // A second call while one is in progress throws InvalidStateException instead of
            // waiting.
            if (ApplyingRemoteFineTuningPackage)
            {
                throw new InvalidStateException("Remote finetuning packages must be applied one at a time");
            }

            // Without a handler on OnApplyRemoteFineTuningPackageAsync, the call returns without
            // doing anything. The busy flag is set only around the handler and cleared in finally;
            // exceptions are logged and rethrown.
            if (OnApplyRemoteFineTuningPackageAsync != null)
            {
                ApplyingRemoteFineTuningPackage = true;
                try
                {
                    await OnApplyRemoteFineTuningPackageAsync(rftInitialAuthenticationPackage, encryptedFittingBlock, progressObserver, token);
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "{0} ApplyRemoteFineTuningPackageAsync exception", LogIdentifier());
                    throw;
                }
                finally
                {
                    ApplyingRemoteFineTuningPackage = false;
                }
            }
        }

        // Snapshots and settings

        public HearingInstrumentSnapshot CreateSnapshot(SnapshotContents settingMask = SnapshotContents.All)
        {
            // Records the selected program index, both volumes and the gain (a clone or the
            // default) whatever settingMask holds; the mask only travels in ContentsFlag and
            // decides what ApplySnapshot restores.
            var snapshot = new HearingInstrumentSnapshot()
            {
                ContentsFlag = settingMask,
                ProgramIndex = SelectedProgramIndex,
                MicrophoneVolume = MicrophoneVolume,
                DeviceVolume = DeviceVolume,
                GainInfo = GainInfo
            };

            var selectedProgram = SelectedProgram;

            // Don't use StandardFeaturesNames since that contains the mutable WDRC-driven feature
            var names = AdvancedFeaturesGlobals.FeatureNamesHighLevelSoundEnhancer.Concat(AdvancedFeaturesGlobals.FeatureNamesTinnitusManager);
            foreach (var name in names)
            {
                // Only features with a non-empty current value name are recorded;
                // ApplyStandardFeatures later skips names with no recording.
                var valueName = selectedProgram.GetCurrentFeatureValueNameForFeatureWithName(name);

                if (!string.IsNullOrEmpty(valueName))
                {
                    snapshot.FeatureToFeatureValue.Add(name, valueName);
                }
            }


            Logger.Trace("Created snapshot {0}", new LogArgumentDeferred(() => JsonConvert.SerializeObject(snapshot, Formatting.Indented)));

            return snapshot;
        }

        public async Task ApplySnapshot(HearingInstrumentSnapshot snapshot)
        {
            Logger.Trace("Applying snapshot {0}", new LogArgumentDeferred(() => JsonConvert.SerializeObject(snapshot, Formatting.Indented)));

            // The program change runs first and is awaited to completion because the volume and
            // gain setters below write to the selected program's remembered values, which must
            // belong to the snapshot's program.
            await ApplyProgramChange(snapshot);

            // EndUpdating sits in finally, so BeginUpdating stays balanced if one of the steps
            // throws.
            BeginUpdating();
            try
            {
                await ApplyMicrophoneVolume(snapshot);
                await ApplyDeviceVolume(snapshot);
                await ApplyGains(snapshot);
                await ApplyStandardFeatures(snapshot);
            }
            finally
            {
                EndUpdating();
            }
        }

        internal async Task ApplyProgramChange(HearingInstrumentSnapshot snapshot)
        {
            // Acts only when the snapshot includes the program and it differs from the current
            // one. The one-shot handler is attached before SelectedProgramIndex is set, so a
            // completion raised inside the setter, as in demo mode, is not missed; it is always
            // detached in finally. The await lasts until ProgramChangeCompleted fires.
            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.Program))
            {
                if (SelectedProgramIndex != snapshot.ProgramIndex)
                {
                    Logger.Trace("Applying program change {0}", snapshot.ProgramIndex);
                    var tcs = new TaskCompletionSource<bool>();
                    ProgramChangeCompleted onProgramChangeCompleted = (instrument, oldProgramIndex, newProgramIndex) => tcs.SetResult(true);
                    try
                    {
                        ProgramChangeCompleted += onProgramChangeCompleted;
                        SelectedProgramIndex = snapshot.ProgramIndex;
                        await tcs.Task;
                    }
                    finally
                    {
                        ProgramChangeCompleted -= onProgramChangeCompleted;
                    }

                    Logger.Trace("Applied program change {0}", snapshot.ProgramIndex);
                }
            }
        }

        private Task ApplyMicrophoneVolume(HearingInstrumentSnapshot snapshot)
        {
            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.MicrophoneVolume))
            {
                Logger.Trace("Applying microphone volume {0}", snapshot.MicrophoneVolume);
                MicrophoneVolume = snapshot.MicrophoneVolume;
            }
            else
            {
                Logger.Trace("Skipping microphone volume");
            }

            return Task.CompletedTask;
        }

        private Task ApplyDeviceVolume(HearingInstrumentSnapshot snapshot)
        {
            // Device volume is applied only when the selected program has a device and that device
            // is connected; otherwise it is skipped, even if the snapshot includes it.
            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.DeviceVolume) && HasDevice && IsDeviceConnected)
            {
                Logger.Trace("Applying device volume {0}", snapshot.DeviceVolume);
                DeviceVolume = snapshot.DeviceVolume;
            }
            else
            {
                Logger.Trace("Skipping device volume HasDevice={0} IsDeviceConnected={1}", HasDevice, IsDeviceConnected);
            }

            return Task.CompletedTask;
        }

        private Task ApplyGains(HearingInstrumentSnapshot snapshot)
        {
            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.BassMiddleTreble) || snapshot.ContentsFlag.HasFlag(SnapshotContents.GainHandles))
            {
                // Take the current handles and only override what is in the snapshot
                var current = GainInfo;

                // Starts from a clone of the current gain, so only the parts named in the mask
                // change. Middle and the crossover selectors are copied only when both the current
                // and the snapshot gain support them.
                if (snapshot.ContentsFlag.HasFlag(SnapshotContents.BassMiddleTreble))
                {
                    Logger.Trace("Setting B/M/T {0}/{1}/{2}", snapshot.GainInfo.Bass, snapshot.GainInfo.Middle, snapshot.GainInfo.Treble);
                    current.Bass = snapshot.GainInfo.Bass;
                    current.Treble = snapshot.GainInfo.Treble;
                    if (current.MiddleSupported && snapshot.GainInfo.MiddleSupported)
                    {
                        current.Middle = snapshot.GainInfo.Middle;
                    }

                    if (current.CrossoverFrequencySelectorsSupported && snapshot.GainInfo.CrossoverFrequencySelectorsSupported)
                    {
                        Logger.Trace("Cross over frequencies {0}/{1}", snapshot.GainInfo.CrossoverFrequencyLowSelector, snapshot.GainInfo.CrossoverFrequencyHighSelector);
                        current.CrossoverFrequencyLowSelector = snapshot.GainInfo.CrossoverFrequencyLowSelector;
                        current.CrossoverFrequencyHighSelector = snapshot.GainInfo.CrossoverFrequencyHighSelector;
                    }
                }

                if (snapshot.ContentsFlag.HasFlag(SnapshotContents.GainHandles) && current.GainHandlesSupported && snapshot.GainInfo.GainHandlesSupported)
                {
                    Logger.Trace("Settings handles");

                    // Handles are copied by position, up to the instrument's own count; for
                    // example, 8 snapshot handles against 6 current ones copy the first 6 and drop
                    // the rest.
                    int i = 0;
                    var currentHandles = current.GainHandles.Count;
                    foreach (var newHandle in snapshot.GainInfo.GainHandles)
                    {
                        // In case the HI only supports fewer handles than the HA logic can produce
                        if (currentHandles > i)
                        {
                            current.SetGainHandle(i++, newHandle);
                        }
                    }
                }
                Logger.Trace("Writing gain info {0}", current);
                // The merged gain is written in one step, without the VolumeChange melody.
                SetGainInfo(current, false);
            }

            return Task.CompletedTask;
        }

        private Task ApplyStandardFeatures(HearingInstrumentSnapshot snapshot)
        {
            // Sound enhancer names come with the StandardFeatures flag and high-level tinnitus
            // manager names with TSGFeature; with neither flag, nothing is applied.
            var names = new string[0];
            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.StandardFeatures))
            {
                names = names.Concat(AdvancedFeaturesGlobals.FeatureNamesHighLevelSoundEnhancer).ToArray();
            }

            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.TSGFeature))
            {
                names = names.Concat(AdvancedFeaturesGlobals.FeatureNamesHighLevelTinnitusManager).ToArray();
            }

            Logger.Trace("Applying these standard features {0}", new LogArgumentDeferred(() => names.Aggregate((i, j) => i + "," + j)));

            var selectedProgram = SelectedProgram;
            foreach (var name in names)
            {
                string preset;

                if (snapshot.FeatureToFeatureValue.TryGetValue(name, out preset))
                {
                    // A recorded preset is set only when the selected program has a descriptor for
                    // that feature name.
                    var featureDescriptor = selectedProgram.GetFeatureDescriptorForFeatureWithName(name);
                    if (featureDescriptor != null)
                    {
                        Logger.Trace("Applying standard feature {0} - {1}", name, preset);
                        selectedProgram.SetCurrentFeatureValueForFeatureWithName(name, preset, false);
                    }
                    else
                    {
                        Logger.Trace("Skipping standard feature {0} - {1}", name, preset);
                    }
                }
                else
                {
                    Logger.Trace("No recording of standard feature {0}", name);
                }
            }

            return Task.CompletedTask;
        }

        #endregion

        public async Task SetStorageData(byte[] data, int offset = 0)
        {
            // Uses on-instrument storage when the platform offers it, and otherwise local
            // persistence for this instrument at the same offset; only the local path needs
            // FinalizeStorageOperation to be written out.
            var handle = await GetPlatformFeature<GNSelfFittingStorage>();
            Logger.Trace("Setting storage offset {0}, data={1}", offset, new LogArgumentDeferred(() => BitConverter.ToString(data)));
            if (handle != null)
            {
                await handle.SetStorage(offset, data);
            }
            else
            {
                (await Singleton.Get<Persistence.IPersistenceManager>()).SetInstrumentStorage(this, offset, data);
            }
        }

        public async Task<byte[]> GetStorageData(int offset = 0)
        {
            byte[] data;
            // Mirrors SetStorageData: instrument storage first, and local persistence when the
            // feature is missing.
            var handle = await GetPlatformFeature<GNSelfFittingStorage>();
            if (handle != null)
            {
                data = await handle.GetStorage(offset);
            }
            else
            {
                var persistenceManager = await Singleton.Get<Persistence.IPersistenceManager>();
                data = persistenceManager.GetInstrumentStorage(this, offset);
            }
            Logger.Trace("Getting storage offset {0}, data={1}", offset, new LogArgumentDeferred(() => BitConverter.ToString(data)));
            return data;
        }

        /// <summary>
        /// Storage on the instrument is written by each SetStorageData; storage kept in local
        /// persistence is written out here.
        /// </summary>
        public async Task FinalizeStorageOperation()
        {
            if (await GetPlatformFeature<GNSelfFittingStorage>() == null)
            {
                (await Singleton.Get<Persistence.IPersistenceManager>()).FlushUserSettings();
            }
        }

        public async Task SetSelfFittingState(HearingInstrumentSelfFittingState state)
        {
            // A missing platform feature makes this a no-op, although the state is still logged as
            // set.
            await ((await GetPlatformFeature<GNSelfFittingState>())?.SetSelfFittingState((byte)state) ?? Task.CompletedTask);
            Logger.Trace($"Self fitting state set: {state}");
        }


        public async Task StartFactoryReset()
        {
            // The command is the first four HIID bytes, each XORed with a fixed character, so Info
            // must carry at least four HIID bytes.
            await StartFactoryReset(new byte[] {
                (byte)(Info.HIID[0] ^ (byte) 'X'),
                (byte)(Info.HIID[1] ^ (byte) 'M'),
                (byte)(Info.HIID[2] ^ (byte) 'E'),
                (byte)(Info.HIID[3] ^ (byte) 'N')
            });
        }

        private async Task StartFactoryReset(byte[] factoryRestartCommmand)
        {
            // Without the feature nothing is sent, but the start is still logged.
            var factoryReset = await GetPlatformFeature<GNFactoryReset>();
            await (factoryReset?.InitiateFactoryReset(factoryRestartCommmand) ?? Task.CompletedTask);
            Logger.Trace("Factory reset started");
        }

        public async Task ReadSupportedFeatures()
        {
            // Bit i of the returned mask maps to the SupportedFeatures member with value i, for i
            // below the number of enum names; for example, a mask of 0b101 yields members 0 and 2.
            // The list is replaced only when the feature exists, and its setter notifies before
            // the list is filled.
            var supportedHiFeatures = await GetPlatformFeature<GNFeatureSupport>();
            if (supportedHiFeatures != null)
            {
                SupportedHIFeatures = new List<SupportedFeatures>();
                int Value = await supportedHiFeatures.GetSupportedFeatures();

                for (int i = 0; i < Enum.GetNames(typeof(SupportedFeatures)).Count(); i++)
                {
                    if ((Value & (1 << i)) != 0)
                    {
                        SupportedFeatures feature = (SupportedFeatures)i;
                        Logger.Trace($"The feature \"{feature}\" is supported on {_side} side.");
                        SupportedHIFeatures.Add(feature);
                    }
                }
            }
        }

        public async Task<bool> ReadStickyVolume()
        {
            // Reads false when the feature is missing.
            return await ((await GetPlatformFeature<GNEnableStickyVC>())?.GetStickyVC() ?? Task.FromResult(false));
        }

        public async Task SetStickyVolume(bool enabled)
        {
            await ((await GetPlatformFeature<GNEnableStickyVC>())?.SetStickyVC(enabled) ?? Task.CompletedTask);
        }

        public async Task PersistLastFittedID()
        {
            // Writes LastFittedId to the instrument; a no-op without the feature.
            await ((await GetPlatformFeature<GNLastFittedID>())?.SetLastFittedID(LastFittedId) ?? Task.CompletedTask);
        }

        public async Task PersistGains()
        {
            // Reads all gain data and writes the same bytes back unchanged; nothing happens
            // without the feature.
            var allGains = await GetPlatformFeature<GNAllGainData>();
            if (allGains != null)
            {
                await allGains.Read();
                var bytes = allGains.Data;
                await allGains.Write(bytes);
            }
        }

        public async Task PersistFeatures()
        {
            // Same read-then-write-back of the unchanged bytes, for all standard features.
            var allStdFeatures = await GetPlatformFeature<GNAllStdFeatures>();
            if (allStdFeatures != null)
            {
                await allStdFeatures.Read();
                var bytes = allStdFeatures.Data;
                await allStdFeatures.Write(bytes);
            }
        }

        public async Task SetDeviceName(string deviceName)
        {
            Logger.Trace("SetDeviceName " + deviceName);
            await ((await GetPlatformFeature<GNDeviceName>())?.SetDeviceName(deviceName) ?? Task.CompletedTask);
        }

        public async Task<string> GetDeviceName()
        {
            Logger.Trace("GetDeviceName");
            // Returns an empty string when the feature is missing.
            return await ((await GetPlatformFeature<GNDeviceName>())?.GetDeviceName() ?? Task.FromResult(string.Empty));
        }

        /// <summary>
        /// Starts an in-situ session for this instrument using the shared connection manager.
        /// </summary>
        public async Task<IInsituApplication> StartInsituAsync() => await InsituApplication.Start(this, await Singleton.Get<IConnectionManager>());

        public async Task StartStream(int slotIndex)
        {
            // Writes the slot index as the current stream source; a no-op without the feature.
            var gnCurrentActiveStreamProgram = await GetPlatformFeature<GNCurrentActiveStreamProgram>();
            if (gnCurrentActiveStreamProgram != null)
            {
                await gnCurrentActiveStreamProgram.SetCurrentStreamSource(slotIndex);
            }
        }

        public async Task StopStream()
        {
            // Sends nothing to the instrument: when the active-program feature exists, it only
            // sets CurrentStreamSourceSlotIndex back to the selected program index.
            var handle = await GetPlatformFeature<GNCurrentActiveProgram>();
            if (handle != null)
            {
                CurrentStreamSourceSlotIndex = (int)SelectedProgramIndex;
            }
        }
        public async Task<bool> GetAutoStreamEnabled(int programIndex)
        {
            // Demo mode and a missing feature both read as disabled.
            if (DemoMode) return false;

            using (await _autoStreamLock.LockAsync())
            {
                var selectorHandle = await GetPlatformFeature<GNProgramNameSelector>();
                var autoStreamHandle = await GetPlatformFeature<GNAutomaticStreaming>();

                if (selectorHandle == null || autoStreamHandle == null)
                {
                    return false;
                }

                // The selector decides which program the automatic streaming read refers to, so
                // both steps stay under the lock.
                await selectorHandle.SetProgramNameSelector((byte)programIndex);
                var isEnabled = await autoStreamHandle.ReadGNAutomaticStreaming();
                Logger.Trace("GetAutoStreamEnabled " + isEnabled.ToString());
                return isEnabled;
            }
        }

        public async Task SetAutoStreamEnabled(int programIndex, bool autoStreamEnabled)
        {
            if (DemoMode) return;

            Logger.Trace("SetAutoStreamEnabled " + autoStreamEnabled.ToString());

            using (await _autoStreamLock.LockAsync())
            {
                var selectorHandle = await GetPlatformFeature<GNProgramNameSelector>();
                var autoStreamHandle = await GetPlatformFeature<GNAutomaticStreaming>();

                if (selectorHandle == null || autoStreamHandle == null)
                {
                    return;
                }

                // Selector first, then the flag, under the same lock as the read, so the two
                // methods never interleave their selector writes.
                await selectorHandle.SetProgramNameSelector((byte)programIndex);
                await autoStreamHandle.SetGNAutomaticStreaming(autoStreamEnabled);
                Logger.Trace("Auto Stream Enabled Set");

            }
        }

        public async Task<bool> RemoveBondedStreamer(StreamSource streamSource)
        {
            if (DemoMode) return false;

            Logger.Trace("RemoveBondedStreamer " + BitConverter.ToString(streamSource.BluetoothAddress));

            using (await _removeStreamerLock.LockAsync())
            {
                var programNameSelectorHandle = await GetPlatformFeature<GNProgramNameSelector>();
                var deleteStreamerBondingHandle = await GetPlatformFeature<GNDeleteStreamerBonding>();

                if (programNameSelectorHandle == null || deleteStreamerBondingHandle == null)
                {
                    Logger.Trace("Failed to remove bonded streamer as one or more handlers are null");
                    return false;
                }

                // The selector is set to the stream source's program slot before deletion is
                // requested. False is returned when a feature is missing or the deletion reports
                // failure.
                await programNameSelectorHandle.SetProgramNameSelector((byte)streamSource.ProgramSlot);

                if (await deleteStreamerBondingHandle.DeleteStreamer(streamSource.BluetoothAddress))
                {
                    Logger.Trace("Bonded streamer removed");
                    return true;
                }

                Logger.Trace("Failed to remove bonded streamer");
                return false;
            }
        }

        public void UpdateStreamSources()
        {
            // Raises a change for AvailableProgramsVersion without changing its value.
            RaisePropertyChanged(() => AvailableProgramsVersion);
        }

        private async Task<TFeature> GetPlatformFeature<TFeature>() where TFeature : BLE.HI.PlatformProperty
        {
            // Looks up this instrument's binding on each call and returns null when there is no
            // binding or no platform yet; each caller in this class treats null as the feature
            // being unavailable.
            var platformBinding = (await Singleton.Get<IConnectionManager>()).GetHIPlatformBindingForHI(this);
            if (platformBinding == null || platformBinding.HIPlatform == null)
            {
                return default(TFeature);
            }
            return await platformBinding.HIPlatform.Get<TFeature>();
        }


        public void ApplyFittedPrograms(BitVector fittedPrograms, bool updateChangeProgramAvailability = true)
        {
            // For every bit whose index is a defined ProgramIndex, the program's IsFitted follows
            // the bit. On Dooku or later, unless updateChangeProgramAvailability is false, non-DAI
            // manual programs also become available exactly when fitted.
            for (var i = 0; i < fittedPrograms.FlagCount; i++)
            {
                if (Enum.IsDefined(typeof(ProgramIndex), i))
                {
                    var program = GetProgramForIndex((ProgramIndex)i) as Program;
                    if (program != null)
                    {
                        program.IsFitted = fittedPrograms[i];

                        if (updateChangeProgramAvailability && program.IsNonDaiManualProgram)
                        {
                            if (Info.ProductInfo.Platform >= ProductInformationPlatform.Dooku)
                            {
                                program.IsAvailable = program.IsFitted;
                            }
                        }
                    }
                }
            }
        }

        public void ApplyAvailablePrograms(BitVector availablePrograms)
        {
            // A clear bit 0 means merge mode, where bits can only turn availability on, never off.
            // The same bit also acts as program 0's own flag in the loops below.
            bool useUpdateList = !availablePrograms[0];

            if (Info.IsAtLeastDooku3_1) // D3.1 Program available
            {
                for (var programIndex = 0; programIndex < availablePrograms.FlagCount; programIndex++)
                {
                    bool isAvailable = availablePrograms[programIndex];
                    if (Enum.IsDefined(typeof(ProgramIndex), programIndex))
                    {
                        var program = GetProgramForIndex((ProgramIndex)programIndex) as Program;
                        if (program != null)
                        {
                            // On Dooku 3.1 and later, every non-manual program is first made
                            // unavailable. Then any program whose category is at most
                            // DeviceProgram, or is DeviceAudioInput, takes its bit, ORed with the
                            // current value in merge mode. For non-manual programs merge mode
                            // changes nothing, since their value was just cleared.
                            if (!program.IsManualProgram)
                            {
                                program.IsAvailable = false;
                            }

                            if (ProgramCategoryArray[programIndex] <= ProgramCategory.DeviceProgram
                                || ProgramCategoryArray[programIndex] == ProgramCategory.DeviceAudioInput)
                            {
                                if (useUpdateList)
                                {
                                    isAvailable |= program.IsAvailable;
                                }

                                program.IsAvailable = isAvailable;
                            }
                        }
                    }
                }
            }
            else // In D3.0 The programs are identified before
            {
                // On older instruments every bit index is cast straight to ProgramIndex without a
                // defined-value check, and availability comes from the bit, ORed with the current
                // value in merge mode.
                for (var i = 0; i < availablePrograms.FlagCount; i++)
                {
                    var isAvailable = availablePrograms[i];

                    var program = (Program)GetProgramForIndex((ProgramIndex)i);
                    if (useUpdateList)
                    {
                        isAvailable |= program.IsAvailable;
                    }

                    program.IsAvailable = isAvailable;
                }
            }
        }

        [JsonIgnore]
        public bool OngoingProgramChange
        {
            get { return _ongoingProgramChange; }
            internal set
            {
                // Counts nested starts: true increments, false decrements, and the count is
                // floored at 0. Only 0 to 1 on true raises ProgramChangeInitiated, with old and
                // new index both the current selection. Only 1 to 0 on false raises
                // ProgramChangeCompleted, from the captured start index. For example, true, true,
                // false, false raises one start and one completion, and a stray false at 0 raises
                // nothing.
                _ongoingProgramCounter += value ? 1 : -1;
                if (_ongoingProgramCounter < 0)
                {
                    _ongoingProgramCounter = 0;
                }
                else if (_ongoingProgramCounter <= 1)
                {
                    var raiseStarted = _ongoingProgramCounter == 1 && value;
                    var raiseEnded = _ongoingProgramCounter == 0 && !value;
                    if (raiseStarted || raiseEnded)
                    {
                        _ongoingProgramChange = value;
                        if (raiseStarted)
                        {
                            _programChangeStartIndex = SelectedProgramIndex;
                            ProgramChangeInitiated?.Invoke(this, _programChangeStartIndex, SelectedProgramIndex);
                        }

                        if (raiseEnded)
                        {
                            ProgramChangeCompleted?.Invoke(this, _programChangeStartIndex, SelectedProgramIndex);
                        }

                        RaisePropertyChanged(() => OngoingProgramChange);
                    }
                }
            }
        }

        [JsonProperty]
        public ProgramIndex SelectedProgramIndex
        {
            get { return _selectedProgramIndex; }
            set
            {
                Logger.Trace("{0}: SetSelectedProgramIndex: {1}", LogIdentifier(), value);
                // Requests for unavailable programs are ignored. Switching to BTB from another
                // program marks the device connected, as does switching to a streamer in demo
                // mode; neither step ever clears the flag.
                if (GetProgramForIndex(value).IsAvailable)
                {
                    _isDeviceConnected |= (_selectedProgramIndex != value && value == ProgramIndex.BTB);
                    _isDeviceConnected |= ((_selectedProgramIndex != value && (value == ProgramIndex.StreamerA || value == ProgramIndex.StreamerB || value == ProgramIndex.StreamerC)) && DemoMode);

                    // Demo mode completes the change immediately. It opens and closes the
                    // program-change count around the switch, so Initiated reports the old index
                    // and Completed reports old and new. It then restores the new program's
                    // remembered volumes, falling back to the defaults when undefined, and its
                    // remembered gain.
                    if (DemoMode)
                    {
                        OngoingProgramChange = true;
                        SetProperty(ref _selectedProgramIndex, value);

                        // Reset the volumes on program change:
                        var program = (Program)SelectedProgram;

                        _microphoneVolume = program.LastKnownMicrophoneVolume;
                        if (_microphoneVolume.IsUndefined())
                        {
                            _microphoneVolume = _defaultMicrophoneVolume;
                        }

                        _deviceVolume = program.LastKnownDeviceVolume;
                        if (_deviceVolume.IsUndefined())
                        {
                            _deviceVolume = _defaultDeviceVolume;
                        }

                        var programGainInfo = program.LastKnownGainInfo;
                        _gainInfo = programGainInfo?.Clone();
                        OngoingProgramChange = false;
                    }
                    else if (_selectedProgramIndex != value)
                    {
                        // Outside demo mode the index is only recorded, with the change marked
                        // ongoing directly; this bypasses the counter and raises no
                        // ProgramChangeInitiated.
                        _ongoingProgramChange = true;
                        _selectedProgramIndex = value;
                        RaisePropertyChanged(() => SelectedProgramIndex);
                    }
                }
                else
                {
                    Logger.Trace(" - Ignored (program is not available)");
                }
            }
        }

        [JsonProperty]
        public uint AvailableProgramsVersion
        {
            get { return _availableProgramsVersion; }
            internal set { SetProperty(ref _availableProgramsVersion, value); }
        }

        [JsonIgnore]
        internal bool FittingChanged
        {
            get { return _fittingChanged; }
            set { SetProperty(ref _fittingChanged, value); }
        }

        [JsonProperty]
        public ulong LastFittedId
        {
            get { return _lastFittedId; }
            // Same as SetLastFittedId(value, true), so it notifies and updates FittingChanged.
            set { SetLastFittedId(value, true); }
        }

        [JsonProperty]
        public Volume DefaultMicrophoneVolume
        {
            get
            {
                return _defaultMicrophoneVolume;
            }
            internal set
            {
                if (_defaultMicrophoneVolume == value)
                {
                    return;
                }

                Logger.Trace("{0}: SetDefaultMicrophoneVolume: {1}", LogIdentifier(), value);

                // The first time a real, unmuted default arrives while the stored one is still
                // Volume.Default(), programs whose last unmuted attenuation still equals the
                // default's volume are seeded with the new value. A muted MicrophoneVolume then
                // shows the new default, which is also why MicrophoneVolume is notified here.
                if (_defaultMicrophoneVolume == Volume.Default() 
                    && value != Volume.Default() && !value.Muted)
                {
                    foreach (Program p in AllPrograms)
                    {
                        if(p.LastKnownUnmutedMicrophoneAttenuation == Volume.Default().CurrentVolume)
                        {
                            p.LastKnownUnmutedMicrophoneAttenuation = value.CurrentVolume;
                        }
                    }
                }

                _defaultMicrophoneVolume = value;
                RaisePropertyChanged(() => DefaultMicrophoneVolume);
                RaisePropertyChanged(() => MicrophoneVolume);
            }
        }

        [JsonProperty]
        public Volume DefaultDeviceVolume
        {
            get
            {
                return _defaultDeviceVolume;
            }
            internal set
            {
                if (_defaultDeviceVolume == value)
                {
                    return;
                }

                Logger.Trace("{0}: SetDefaultDeviceVolume: {1}", LogIdentifier(), value);

                // Same seeding rule as DefaultMicrophoneVolume, applied to each program's last
                // unmuted device attenuation.
                if (_defaultDeviceVolume == Volume.Default() 
                    && value != Volume.Default() && !value.Muted)
                {
                    foreach (Program p in AllPrograms)
                    {
                        if (p.LastKnownUnmutedDeviceAttenuation == Volume.Default().CurrentVolume)
                        {
                            p.LastKnownUnmutedDeviceAttenuation = value.CurrentVolume;
                        }
                    }
                }

                _defaultDeviceVolume = value;
                RaisePropertyChanged(() => DefaultDeviceVolume);
                RaisePropertyChanged(() => DeviceVolume);
            }
        }

        [JsonIgnore]
        // Note that MicrophoneVolume is not using the SetProperty call.
        // MicrophoneVolume is set often in R3, so we want to avoid the EqualityComparer
        // which might trash performance by unboxing the Volume structure all the time.
        public Volume MicrophoneVolume
        {
            get
            {
                // The volume is copied, so a muted reading returns the stored Muted flag with the
                // selected program's last unmuted attenuation as the current value, while the
                // field itself is left unchanged.
                Volume microphoneVolume = _microphoneVolume;

                if (_microphoneVolume.Muted)
                {
                    var program = (Program)SelectedProgram;
                    microphoneVolume.CurrentVolume = program.LastKnownUnmutedMicrophoneAttenuation;
                }
                return microphoneVolume;
            }
            set
            {
                // Equal values return early. Otherwise the selected program remembers the value
                // and, when unmuted, its attenuation, before the field is stored and notified.
                if (_microphoneVolume == value)
                {
                    return;
                }

                var program = (Program)SelectedProgram;

                program.LastKnownMicrophoneVolume = value;

                if (!value.Muted)
                {
                    program.LastKnownUnmutedMicrophoneAttenuation = value.CurrentVolume;
                }

                Logger.Trace("{0}: SetMicrophoneVolume: {1}", LogIdentifier(), value);
                _microphoneVolume = value;
                RaisePropertyChanged(() => MicrophoneVolume);

            }
        }

        internal void SetMicrophoneVolumeForProgram(ProgramIndex programIndex, Volume volume)
        {
            // This can be used to set the microphone volume to a paused program
            if (programIndex == (ProgramIndex)0xff)
            {
                // (ProgramIndex)0xff is replaced by the selected index.
                programIndex = SelectedProgramIndex;
            }

            var program = (Program)GetProgramForIndex(programIndex);

            program.LastKnownMicrophoneVolume = volume;

            if (!volume.Muted)
            {
                program.LastKnownUnmutedMicrophoneAttenuation = volume.CurrentVolume;
            }

            Logger.Trace("{0}: SetMicrophoneVolumeForProgram: {1} Volume: {2}", LogIdentifier(), programIndex, volume);
            // The named program's memory is updated, and the instrument-level volume is
            // overwritten whichever program was named.
            _microphoneVolume = volume;
            RaisePropertyChanged(() => MicrophoneVolume);
        }

        [JsonIgnore]
        public Volume DeviceVolume
        {
            get
            {
                // Like MicrophoneVolume, a muted value is returned with the selected program's
                // last unmuted device attenuation.
                Volume deviceVolume = _deviceVolume;

                if (_deviceVolume.Muted)
                {
                    var program = SelectedProgram as Program;

                    deviceVolume.CurrentVolume = program.LastKnownUnmutedDeviceAttenuation;
                }

                return deviceVolume;
            }
            set
            {
                if (_deviceVolume == value)
                {
                    return;
                }

                SetDeviceVolume(value);
            }
        }

        /// <summary>
        /// fromOtherSide is true when the value is mirrored from the paired instrument; it stops
        /// the value from being mirrored back, and mirroring is attempted only when Owner is set.
        /// </summary>
        private void SetDeviceVolume(Volume value, bool fromOtherSide = false)
        {
            var program = SelectedProgram as Program;

            program.LastKnownDeviceVolume = value;

            if (!value.Muted)
            {
                program.LastKnownUnmutedDeviceAttenuation = value.CurrentVolume;
            }

            Logger.Trace("{0}: SetDeviceVolume: {1}", LogIdentifier(), value);
            _deviceVolume = value;

            if (Owner != null && !fromOtherSide)
            {
                HandleTSGDeviceVolume(program, _deviceVolume);
            }

            RaisePropertyChanged(() => DeviceVolume);
        }

        internal async Task WriteInstrumentName(ProgramIndex index, string name)
        {
            if (DemoMode)
            {
                return;
            }

            using (await _programNameLock.LockAsync())
            {
                var selectorHandle = await GetPlatformFeature<GNProgramNameSelector>();
                var nameHandle = await GetPlatformFeature<GNProgramName>();

                if (selectorHandle != null && nameHandle != null)
                {
                    await selectorHandle.SetProgramIndexSelector((byte)index);
                    await nameHandle.SetProgramName(name);
                }
            }
        }

        private void HandleTSGDeviceVolume(IProgram selectedProgram, Volume deviceVolume)
        {
            // Copies the volume to the other side only when this side's selected program has TSG
            // enabled on Dooku or later, the other side exists with the same program index
            // selected, and that program has TSG disabled.
            if (selectedProgram.TSGEnabled && Info.IsAtLeastDooku)
            {
                var other = OtherSide;
                if (other != null)
                {
                    var otherSelectedProgram = other.SelectedProgram;
                    if (selectedProgram.Index == otherSelectedProgram.Index)
                    {
                        if (!otherSelectedProgram.TSGEnabled)
                        {
                            other.SetDeviceVolume(deviceVolume, true);
                        }
                    }
                }
            }
        }

        private HearingInstrument OtherSide
        {
            get
            {
                // Left picks Owner.HIRight, and any other side picks Owner.HILeft; the result is
                // null if that instance is not a HearingInstrument.
                var other = (Side == HearingInstrumentSide.Left ? Owner.HIRight : Owner.HILeft);
                return other as HearingInstrument;
            }
        }

        internal void SetDeviceVolumeForProgram(ProgramIndex programIndex, Volume volume)
        {
            // Unlike SetDeviceVolume, there is no TSG mirroring and no 0xff substitution, and the
            // instrument-level device volume is overwritten whichever program was named.
            var program = GetProgramForIndex(programIndex) as Program;

            program.LastKnownDeviceVolume = volume;

            if (!volume.Muted)
            {
                program.LastKnownUnmutedDeviceAttenuation = volume.CurrentVolume;
            }

            Logger.Trace("{0}: SetDeviceVolumeForProgram: {1} Volume: {2}", LogIdentifier(), programIndex, volume);
            _deviceVolume = volume;

            RaisePropertyChanged(() => DeviceVolume);
        }

        [JsonIgnore]
        public bool HasDevice
        {
            get { return SelectedProgram.HasDevice; }
        }

        [JsonIgnore]
        public bool IsDeviceConnected
        {
            get
            {
                // Always false unless Connected. LEConnected mix-in with a streamer program counts
                // as connected, and any other mix-in state does not. With no mix-in, telecoil and
                // audio input programs count as connected, streamer programs use the stored flag,
                // and all other categories count only on Dooku or later with TSG enabled on the
                // selected program.
                if (State != HearingInstrumentState.Connected)
                    return false;

                switch (MixInState)
                {
                    case HIMixInState.LEConnected when SelectedProgram.Category == ProgramCategory.DeviceStreamer:
                        return true;

                    default:
                        if (MixInState != HIMixInState.NoMixIn)
                            return false;

                        switch (SelectedProgram.Category)
                        {
                            case ProgramCategory.NoDevice:
                                return Info.IsAtLeastDooku && SelectedProgram.TSGEnabled;
                            case ProgramCategory.DeviceTelecoil: // The telecoil device is considered in its own
                            case ProgramCategory.DeviceAudioInput:
                                return true;
                            case ProgramCategory.DeviceStreamer: // The streamer have its own definition of 'device connected'
                                return _isDeviceConnected;
                            default:
                                return Info.IsAtLeastDooku && SelectedProgram.TSGEnabled;
                        }
                }
            }
            internal set
            {
                Logger.Trace("{0}: SetIsDeviceConnected: {1}", LogIdentifier(), value);
                // Writes the flag that only the streamer case of the getter reads; the
                // notification fires even when nothing changed.
                _isDeviceConnected = value;
                RaisePropertyChanged(() => IsDeviceConnected);
            }
        }

        [JsonIgnore]
        public bool MixInSupported
        {
            get { return Info.IsAtLeastDooku; }
        }

        [JsonIgnore]
        public HIMixInState MixInState
        {
            get
            {
                return _mixInState;
            }
            set
            {
                if (_mixInState == value)
                {
                    return;
                }

                Logger.Trace("{0}: SetMixInState: {1}", LogIdentifier(), value);
                _mixInState = value;
                // HasDevice, IsDeviceConnected and IsStreamingAudio are notified as well, the last
                // two because their getters read the mix-in state.
                RaisePropertyChanged(() => MixInState);
                RaisePropertyChanged(() => HasDevice);
                RaisePropertyChanged(() => IsDeviceConnected);
                RaisePropertyChanged(() => IsStreamingAudio);
            }
        }
        [JsonIgnore]
        public StreamStatusType StreamStatusType
        {
            get
            {
                return _streamStatusType;
            }
            set
            {
                // Logged on every call but notified only on change.
                Logger.Trace("{0}: SetStreamStatusType: {1}", LogIdentifier(), value);
                if (_streamStatusType != value)
                {
                    _streamStatusType = value;
                    RaisePropertyChanged(() => StreamStatusType);
                }

            }
        }

        [JsonProperty]
        public int CurrentStreamSourceSlotIndex
        {
            get
            {
                return _currentStreamSourceSlotIndex;
            }
            set
            {
                SetProperty(ref _currentStreamSourceSlotIndex, value);
            }
        }

        [JsonIgnore]
        public bool HasStreamerMixedIn
        {
            get
            {
                // Requires the current stream slot within 0..31, with a category above NoDevice,
                // while Connected, and then a mix-in state of LEMixIn, BDUPLEXMixIn or
                // LEConnected; for example, slot 5 with a streamer category but NoMixIn gives
                // false.
                bool hasStreamer = CurrentStreamSourceSlotIndex >= 0 && CurrentStreamSourceSlotIndex < 32 && ProgramCategoryArray[CurrentStreamSourceSlotIndex] > ProgramCategory.NoDevice && State == HearingInstrumentState.Connected;
                if (hasStreamer)
                {
                    var mixInState = MixInState;

                    bool isMixedIn = mixInState == HIMixInState.LEMixIn || mixInState == HIMixInState.BDUPLEXMixIn || mixInState == HIMixInState.LEConnected;

                    hasStreamer = isMixedIn;
                }
                return hasStreamer;
            }
        }

        public void ProgramCategoryArrayUpdated()
        {
            // Relays changes made directly to ProgramCategoryArray, since writing an array element
            // raises nothing by itself.
            ProgramCategoriesUpdated?.Invoke();
        }

        [JsonIgnore]
        public bool IsStreamingAudio
        {
            get
            {
                // In demo mode and before Dooku the value is derived: streaming programs, and auto
                // programs other than AutoPhone, count as streaming, and otherwise any mix-in
                // does; for example, AutoPhone with NoMixIn reads false. Only Dooku or later
                // outside demo mode uses the stored flag.
                if (DemoMode || !Info.IsAtLeastDooku)
                {
                    var program = SelectedProgram as Program;
                    if (!program.IsStreamingProgram &&
                        (!program.IsAutoProgram || program.Index == ProgramIndex.AutoPhone))
                    {
                        return MixInState != HIMixInState.NoMixIn;
                    }

                    return true;

                }

                return isStreamingAudio;
            }
            set
            {
                Logger.Trace("{0}: SetIsStreamingAudio: {1}", LogIdentifier(), value);
                if (isStreamingAudio != value)
                {
                    isStreamingAudio = value;
                    RaisePropertyChanged(() => IsStreamingAudio);
                }
            }
        }

        [JsonProperty]
        public bool IsRemoteControlPaired
        {
            get
            {
                return _isRemoteControlPaired;
            }
            internal set
            {
                Logger.Trace("{0}: SetIsRemoteControlPaired: {1}", LogIdentifier(), value);
                // This and the similar flag setters below notify on every assignment, even when
                // the value is unchanged.
                _isRemoteControlPaired = value;
                RaisePropertyChanged(() => IsRemoteControlPaired);
            }
        }

        [JsonProperty]
        public bool IsBTBPaired
        {
            get
            {
                return _isBTBPaired;
            }
            internal set
            {
                Logger.Trace("{0}: SetIsBTBPaired: {1}", LogIdentifier(), value);
                _isBTBPaired = value;
                RaisePropertyChanged(() => IsBTBPaired);
            }
        }

        [JsonProperty]
        public bool SatisfyActivated
        {
            get { return satisfyActivated; }
            internal set
            {
                Logger.Trace("{0}: SetSatisfyActivated: {1}", LogIdentifier(), value);
                satisfyActivated = value;
                RaisePropertyChanged(() => SatisfyActivated);
                // OngoingSatisfy depends on both satisfy properties, so each of their setters
                // notifies it too.
                RaisePropertyChanged(() => OngoingSatisfy);
            }
        }

        [JsonProperty]
        public ushort SatisfyProgress
        {
            get { return _satisfyProgress; }
            internal set
            {
                Logger.Trace("{0}: SetSatisfyProgress: 0x{1}", LogIdentifier(), value.ToString("X04"));
                _satisfyProgress = value;
                RaisePropertyChanged(() => SatisfyProgress);
                RaisePropertyChanged(() => OngoingSatisfy);
            }
        }

        [JsonIgnore]
        public bool OngoingSatisfy
        {
            // Satisfy counts as running while activated with progress below 0x7fff; for example,
            // 0x4000 while activated is ongoing, while the default 0x7fff is idle.
            get { return SatisfyActivated && SatisfyProgress < DefaultSatisfyProgress; }
        }

        [JsonProperty]
        public bool GainInfoEnabled
        {
            get { return _gainInfoEnabled; }
            internal set { SetProperty(ref _gainInfoEnabled, value); }
        }

        private GainInfo GainInfoDefault()
        {
            // The default gain is built from Info, so it follows Info changes.
            return GainInfo.Default(_info);
        }

        [JsonIgnore]
        public GainInfo GainInfo
        {
            get
            {
                // Returns a clone, or the Info-based default when none has been received, so
                // callers cannot alter the stored gain.
                return _gainInfo == null ? GainInfoDefault() : _gainInfo.Clone();
            }
            set
            {
                if (_gainInfo == value)
                {
                    return;
                }

                // When crossover selectors are supported but both are 0, they are set to 1000 Hz
                // and 3000 Hz on the passed object itself before it is stored.
                if (value.CrossoverFrequencySelectorsSupported && value.CrossoverFrequencyLowSelector == 0 && value.CrossoverFrequencyHighSelector == 0)
                {
                    value.CrossoverFrequencyLowSelector = GainInfo.CrossoverFrequencySelectorType.Freq1000Hz;
                    value.CrossoverFrequencyHighSelector = GainInfo.CrossoverFrequencySelectorType.Freq3000Hz;
                }

                if (!OngoingSatisfy)
                {
                    // Outside satisfy, the selected program remembers a clone, and a VolumeChange
                    // melody plays when the value differs from the current one and SetGainInfo has
                    // not suppressed it.
                    var program = SelectedProgram as Program;
                    program.LastKnownGainInfo = value.Clone();
                    var playMelody = ((value != GainInfo) && !_suppressGainInfoMelody);

                    Logger.Trace("{0}: SetGainInfo: {1}", LogIdentifier(), value);
                    _gainInfo = value.Clone();

                    if (playMelody)
                    {
                        Melody = HearingInstrumentMelody.VolumeChange;
                    }
                }
                else if ((GainInfo.IsP4P5 && (value.IsP6 || value.IsD1))
                      || ((GainInfo.IsP6 || GainInfo.IsD1) && value.IsP4P5))
                {
                    // During satisfy, only allow changes inside same group (P4-P5 to P4-P5) to avoid UI update,
                    // KUpdate will be send by HI.
                    Logger.Trace("{0}: SetGainInfo: {1}", LogIdentifier(), value);
                    // During satisfy, the value is stored only when one of current and new is in
                    // the IsP4P5 group and the other is IsP6 or IsD1. Other values are dropped,
                    // and the program's remembered gain is not updated.
                    _gainInfo = value.Clone();
                }

                // Raised on every path past the equality check, including when the value was
                // dropped.
                RaisePropertyChanged(() => GainInfo);
            }
        }

        public void SetGainInfo(GainInfo gainInfoParam, bool playMelody = true)
        {
            // Suppression covers exactly this one assignment and is cleared right after.
            _suppressGainInfoMelody = !playMelody;
            GainInfo = gainInfoParam;
            _suppressGainInfoMelody = false;
        }

        public void SetLastFittedId(ulong id, bool persist)
        {
            Logger.Trace("{0}: SetLastFittedId: 0x{1}", LogIdentifier(), id.ToString("X016"));
            // With persist, FittingChanged records whether the id differs, and LastFittedId and
            // State are notified; for example, the same id with persist sets FittingChanged to
            // false. Without persist, the id is stored silently.
            if (persist)
            {
                FittingChanged = !(_lastFittedId == id);

                _lastFittedId = id;

                RaisePropertyChanged(() => LastFittedId);
                RaisePropertyChanged(() => State);
            }
            else
            {
                _lastFittedId = id;
            }
        }

        [JsonIgnore]
        public bool SealingStatus
        {
            get { return _sealingStatus; }
            set
            {
                _sealingStatus = value;
                RaisePropertyChanged(() => SealingStatus);
            }
        }

        [JsonIgnore]
        public FactoryResetState FactoryResetState
        {
            get { return _factoryResetState; }
            set
            {
                _factoryResetState = value;
                RaisePropertyChanged(() => FactoryResetState);
            }
        }

        public List<SupportedFeatures> SupportedHIFeatures
        {
            get { return _supportedFeatures; }
            set
            {
                // Replacing the list notifies; later Add calls on that list do not.
                _supportedFeatures = value;
                RaisePropertyChanged(() => SupportedHIFeatures);
            }
        }

        [JsonIgnore]
        public HearingInstrumentMelody Melody
        {
            get { return melody; }
            set
            {
                Logger.Trace("{0}: SetMelody: {1}", LogIdentifier(), value);
                // Notifies on every assignment, so setting the same melody again raises a second
                // change; LowBatteryWarning also raises BatteryLowMelodyPlayed before the property
                // change.
                melody = value;
                if (melody == HearingInstrumentMelody.LowBatteryWarning)
                {
                    OnBatteryLowMelodyPlayed();
                }
                RaisePropertyChanged(() => Melody);
            }
        }

        public void OnBatteryLowMelodyPlayed()
        {
            Logger.Trace("{0}: Raising BatteryLowMelodyPlayed event", LogIdentifier());
            BatteryLowMelodyPlayed?.Invoke();
        }

        [JsonIgnore]
        public HearingInstrumentLed Led
        {
            get { return led; }
            set
            {
                Logger.Trace("{0}: SetLed: {1}", LogIdentifier(), value);
                led = value;
                RaisePropertyChanged(() => Led);
            }
        }

        [JsonProperty]
        public bool IsRFTEnabled
        {
            get
            {
                return isRFTEnabled;
            }
            internal set
            {
                Logger.Trace("{0}: SetIsRFTEnabled: {1}", LogIdentifier(), value);
                isRFTEnabled = value;
                RaisePropertyChanged(() => IsRFTEnabled);
            }
        }

        [JsonProperty]
        public bool IsRFUEnabled
        {
            get
            {
                return isRFUEnabled;
            }
            internal set
            {
                Logger.Trace("{0}: SetIsRFUEnabled: {1}", LogIdentifier(), value);
                isRFUEnabled = value;
                RaisePropertyChanged(() => IsRFUEnabled);
            }
        }

        [JsonIgnore]
        public bool GettingDeviceHistoryRecord
        {
            get
            {
                return gettingDeviceHistoryRecord;
            }
            internal set
            {
                Logger.Trace("{0}: SetGettingDeviceHistoryRecord: {1}", LogIdentifier(), value);
                gettingDeviceHistoryRecord = value;
                RaisePropertyChanged(() => GettingDeviceHistoryRecord);
            }
        }

        [JsonIgnore]
        public bool ApplyingRemoteFineTuningPackage
        {
            get
            {
                return applyingRemoteFineTuningPackage;
            }
            internal set
            {
                Logger.Trace("{0}: SetApplyingRemoteFineTuningPackage: {1}", LogIdentifier(), value);
                applyingRemoteFineTuningPackage = value;
                RaisePropertyChanged(() => ApplyingRemoteFineTuningPackage);
            }
        }

        [JsonProperty]
        public Place LastKnownLocation
        {
            get
            {
                return lastKnownLocation;
            }
            set
            {
                Logger.Trace("{0}: Set LastKnownLocation: {1}", LogIdentifier(), value);
                lastKnownLocation = value;
                RaisePropertyChanged(() => LastKnownLocation);
            }
        }

        [JsonIgnore]
        public byte[] ReceiverInEar
        {
            get => _receiverInEar;
            set
            {
                // Arrays are compared by reference, so a new array with the same bytes still
                // counts as a change and is notified.
                if (value != _receiverInEar)
                {
                    Logger.Trace("{0}: Set ReceiverInEar: {1} ", LogIdentifier(), value == null ? "null" : BitConverter.ToString(value));
                    _receiverInEar = value;
                    RaisePropertyChanged(() => ReceiverInEar);
                }
            }
        }

        [JsonProperty]
        public bool IsReceiverInEarSupported
        {
            get { return _isReceiverInEarSupported; }
            set { SetProperty(ref _isReceiverInEarSupported, value); }
        }

        [JsonProperty]
        public byte[] AuracastOperation
        {
            get { return _auracastOperation; }
            set { SetProperty(ref _auracastOperation, value); }
        }

        [JsonProperty]
        public bool AnswerCallsTapFeatureAvailable
        {
            get => _answerCallsTapFeatureAvailable;
            set => SetProperty(ref _answerCallsTapFeatureAvailable, value);
        }

        [JsonProperty]
        public bool ChangeProgramTapFeatureAvailable
        {
            get => _changeProgramTapFeatureAvailable;
            set => SetProperty(ref _changeProgramTapFeatureAvailable, value);
        }

        [JsonProperty]
        public bool AnswerCallsTapFeatureEnabled
        {
            get => _answerCallsTapFeatureEnabled;
            set => SetProperty(ref _answerCallsTapFeatureEnabled, value);
        }

        [JsonProperty]
        public bool ChangeProgramTapFeatureEnabled
        {
            get => _changeProgramTapFeatureEnabled;
            set => SetProperty(ref _changeProgramTapFeatureEnabled, value);
        }

        [JsonProperty]
        public string Name { get; set; } = null;

        public void SetState(HearingInstrumentState stateParam)
        {
            // Each Set* and Raise* method from here on acts only in demo mode and is a no-op
            // otherwise; they route through the same setters as live updates.
            if (DemoMode)
            {
                State = stateParam;
            }
        }

        public void SetConnectingProgress(double progress)
        {
            if (DemoMode)
            {
                ConnectingProgress = progress;
            }
        }

        public void SetBatteryLevel(byte batteryLevelParam)
        {
            if (DemoMode)
            {
                BatteryLevel = batteryLevelParam;
            }
        }

        public void SetBatteryChargerState(HIBatteryChargerState batteryChargerStateParam)
        {
            if (DemoMode)
            {
                BatteryChargerState = batteryChargerStateParam;
            }
        }

        public void SetIsDeviceConnected(bool isDeviceConnectedParam)
        {
            if (DemoMode)
            {
                IsDeviceConnected = isDeviceConnectedParam;
            }
        }

        public void SetMixInState(HIMixInState mixInStateParam)
        {
            if (DemoMode)
            {
                MixInState = mixInStateParam;
            }
        }

        public void SetIsRemoteControlPaired(bool isRemoteControlPairedParam)
        {
            if (DemoMode)
            {
                IsRemoteControlPaired = isRemoteControlPairedParam;
            }
        }

        public void SetIsBTBPaired(bool isBTBPairedParam)
        {
            if (DemoMode)
            {
                IsBTBPaired = isBTBPairedParam;
            }
        }

        public void SetRechargeableStatus(bool isRechargeableParam)
        {
            if (DemoMode)
            {
                // Info is cloned, edited and assigned back because the getter hands out copies;
                // the first device name is used when rechargeable and the second otherwise.
                var info = Info;
                info.DeviceName = isRechargeableParam ? "RS.D1.Top.BeBTE45DWHO.0.0" : "RS.P6.Top.BeBTE13DWHO.0.0";
                Info = info;
            }
        }

        public void SetSatisfyActivated(bool satisfyActivatedParam)
        {
            if (DemoMode)
            {
                SatisfyActivated = satisfyActivatedParam;
            }
        }

        public void SetSatisfyProgress(ushort satisfyProgressParam)
        {
            if (DemoMode)
            {
                SatisfyProgress = satisfyProgressParam;
            }
        }

        public void SetGainInfoEnabled(bool gainInfoEnabledParam)
        {
            if (DemoMode)
            {
                GainInfoEnabled = gainInfoEnabledParam;
            }
        }

        public void RaiseAvailableProgramsPropertyChanged()
        {
            if (DemoMode)
            {
                RaisePropertyChanged(() => AvailablePrograms);
            }
        }

        public void SetReceiverInEarState(byte[] receiverInEarState)
        {
            if (DemoMode)
            {
                ReceiverInEar = receiverInEarState;
            }
        }

        public void RaiseAllStreamSourcesUpdated()
        {
            // Passes the live StreamSources collection, not a copy.
            AllStreamSourcesUpdated?.Invoke(this, new AllStreamSourcesUpdatedEventArgs(StreamSources));
        }

        private void InitialisePrograms()
        {
            // Enum.Parse on the numeric string gives the enum value equal to the position, so list
            // index and ProgramIndex agree. Each program starts with no device and no input mode
            // and is bound to this owner.
            allPrograms = new List<Program>(HearingGlobals.NbOfHearingInstrumentPrograms);

            for (int i = 0; i < HearingGlobals.NbOfHearingInstrumentPrograms; i++)
            {
                ProgramIndex programIndex = (ProgramIndex)Enum.Parse(typeof(ProgramIndex), i.ToString());
                allPrograms.Insert(i, new Program(Side, programIndex, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode));
            }

            foreach (var program in allPrograms)
            {
                program.OwnerHI = this;
            }

        }

        private void InspectAndAdaptPrograms()
        {
            // Lists stored with fewer programs are padded at the end with empty programs, keeping
            // each position equal to its ProgramIndex; longer lists are left as they are, and
            // SanityCheck rejects them.
            if (allPrograms.Count < HearingGlobals.NbOfHearingInstrumentPrograms)
            {
                // Appending default programs that were added in later version
                for (int i = allPrograms.Count; i < HearingGlobals.NbOfHearingInstrumentPrograms; i++)
                {
                    ProgramIndex programIndex = (ProgramIndex)Enum.Parse(typeof(ProgramIndex), i.ToString());
                    allPrograms.Insert(i, new Program(Side, programIndex, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode));
                }
            }
        }

        private void SetProgramPropertyChangedListeners()
        {
            // Called from the side constructor and from OnDeserialized once the list is complete,
            // so each program is subscribed once.
            foreach (var program in allPrograms)
            {
                program.PropertyChanged += ProgramPropertyChanged;
            }
        }
    }
}
