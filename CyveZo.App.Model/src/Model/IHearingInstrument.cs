using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Model
{
    /// <summary>
    /// Side of the head the instrument is worn on.
    /// </summary>
    public enum HearingInstrumentSide { Left, Right, Unknown }

    /// <summary>
    /// Connection states from least to most connected.
    /// </summary>
    public enum HearingInstrumentState { NotUsed, Paired, Connecting, Connected,
        Disconnecting,
        Entered,
        Lost,
        NotAvailable,
        In,
        Out,
        Standby,
        PersonalInactive,
        TransientProblem,
        Localizing,
        Disconnected = Paired,
        NotDefined = NotUsed,
        BleConnecting = Connecting,
        ConnectedAndAttributesRead = Connected,
        ConnectionFailed = Paired,
        Fitted = Connected,
        HiCommunicationEstablished = Connected,
        Idle = NotUsed,
        InUse = Connected,
        InitialState = NotUsed,
        Missing = Paired,
        None = NotUsed,
        NotConnected = Paired,
        NotInUse = NotUsed,
        NotPaired = NotUsed,
        PairedConnected = Connected,
        Ready = Connected,
        Unavailable = Paired,
        Unknown = NotUsed,
        UnknownState = NotUsed,
        NotReady = NotUsed,
        NotConfigured = NotUsed,
        Running = Connected,
        Success = Connected,
        ActiveUseCompatible = Connected }

    public enum HIMixInState { NoMixIn, iPhoneMixIn, BTBMixIn,
        MixIn,
        MixInOnly,
        LEConnected,
        LEMixIn,
        BDUPLEXMixIn,
        BtBSync,
        MasterDataSync,
        Btb = BTBMixIn,
        IPhone = iPhoneMixIn,
        None = NoMixIn,
        NotMixed = NoMixIn,
        NotMixedIn = NoMixIn,
        Off = NoMixIn,
        Hearing = NoMixIn,
        iPhone = iPhoneMixIn,
        B2B = BTBMixIn }

    /// <summary>
    /// Values follow the device encoding, with 0 meaning bonded.
    /// </summary>
    public enum HILLBondState
    {
        Bonded = 0x00,
        Unbonded = 0x01
    }

    public enum HIBatteryChargerState
    {
        NotCharging = 0x00,
        Charging = 0x01,
        FullyCharged,
        ChargerConnectedReady,
        IsCharging = Charging,
        NoCharger = NotCharging,
        NotInCharger = NotCharging,
        Off = NotCharging,
        On = Charging,
        CuffIn = Charging
    }

    public enum ActiveVentState : byte
    {
        VentClosed = 0,
        VentOpen = 1
    }

    public enum BimodalSide
    {
        None = 0,
        Left = 1,
        Right = 2
    }

    /// <summary>
    /// Device reported codes: started 0x01, finished 0x10, and failures in the 0xE0 range.
    /// </summary>
    public enum FactoryResetState
    {
        Idle                              = 0x00,
        FactoryResetStarted               = 0x01,
        FactoryResetFinished              = 0x10,
        FactoryResetFailed                = 0xE0,
        FactoryResetFailedCommandRejected = 0xE1,
        FactoryResetFailedHIBusy          = 0xEB
    }

    /// <summary>
    /// Position of each accessory kind within the proximity pairing data.
    /// </summary>
    public enum HIProximityPairingOffset { RemoteControl, BTB, StreamerA, StreamerB, StreamerC }

    /// <summary>
    /// Numeric values come from the device; 0x07, 0x0A and 0x0B are not defined.
    /// </summary>
    public enum HIProximityPairingAccessoryType 
    {
        NoAccessory     = 0x00,
        SASType1        = 0x01,
        SpouseMicType1  = 0x02,
        SASType2        = 0x03,
        SpouseMicType2  = 0x04,
        SpouseMicProType2  = 0x05,
        SpouseMicMicroType2  = 0x06,
        BTBType1        = 0x08,
        BTBType2        = 0x09,
        RCType1         = 0x0C,
        RCType2         = 0x0D,
        BTB = BTBType1,
        BTB2E = BTBType2,
        RC = RCType1,
        RC2E = RCType2
    } 

    /// <summary>
    /// Values are device melody ids and are not in declaration order; keep each number when adding
    /// members.
    /// </summary>
    public enum HearingInstrumentMelody
    {
        Idle = 0,

        VolumeChange = 5,
        VolumeLimitReached = 6,

        Program1Selected = 1,
        Program2Selected = 2,
        Program3Selected = 3,
        Program4Selected = 4,
        DAIProgramSelected = 11,
        AutoPhoneProgramSelected = 10,

        StreamingEnabled = 12,
        BTBStreamingEnabled = 16,
        BTPhoneRinging = 14,

        DelayedActivation5Sec = 21,
        DelayedActivation10Sec = 9,
        DelayedActivation20Sec = 19,
        DelayedActivation30Sec = 20,

        DeviceDiagnostics = 17,

        FlightMode = 15,

        LowBatteryWarning = 7,
        PowerDown = 8,

        WirelessPairingSucceeded = 13,
        WirelessExit = 18,

        Kill = 22,

        Busy = 23,
        SetPersonalization,
        HeyCyveZo,
        None = Idle
    }

    /// <summary>
    /// Values count from 0 in declaration order, so new members should only be added at the end.
    /// </summary>
    public enum HearingInstrumentLed
    {
        Idle,

        VolumeChange,
        VolumeMaxMin,

        Status1,
        Status2,
        Status3,
        Status4,
        Status5,
        StatusStream,

        Program1,
        Program2,
        Program3,
        Program4,
        Program5,
        ProgramStream,

        LowBattery,
        NormalStart,
        FlightModeStart,

        StatusStreamerA,
        StatusStreamerB,
        StatusStreamerC,

        BTBStreamer,

        BTLEConnect,
        BTLEDisconnect,
        BTLEDemoLed,
    }

    /// <summary>
    /// Initiated comes before a program change and Completed after it, with the same old and new
    /// index.
    /// </summary>
    public delegate void ProgramChangeInitiated(IHearingInstrument hearingInstrument, ProgramIndex oldProgramIndex, ProgramIndex newProgramIndex);
    public delegate void ProgramChangeCompleted(IHearingInstrument hearingInstrument, ProgramIndex oldProgramIndex, ProgramIndex newProgramIndex);
    public delegate void ConnectionProgressChanged(IHearingInstrument instrument);
    public delegate void BatteryLowMelodyPlayed();

    /// <summary>
    /// These delegates let a handler replace the instrument's own data fetch.
    /// </summary>
    public delegate Task<byte[]> GetAllGainDataArrayAsync();
    public delegate Task<ADLInfo> GetADLInfoAsync();
    public delegate Task<byte[]> GetChallengeResponseAsync(byte[] challenge);
    public delegate Task<byte[]> GetDeviceHistoryRecordAsync(byte[] challenge);
    public delegate Task ApplyRemoteFineTuningPackageAsync(byte[] rftInitialAuthenticationPackage, byte[] encryptedFittingBlock, IProgress<double> progressObserver = null, CancellationToken? token = null);
    public delegate string GetDemoModeProgramName(int unifiedEnvId, ProgramAccessoryType accessoryType);

    /// <summary>
    /// Flags that can be combined; None means nothing is cached.
    /// </summary>
    [Flags]
    public enum HICachedPropertyStrategy
    {
        None          = 0,
        Fitting       = 1 << 0,
        Firmware      = 1 << 1,
        OnlyOnRequest = 1 << 2,
    }

    /// <summary>
    /// One hearing instrument with its connection, battery, programs, volumes and device commands.
    /// </summary>
    public interface IHearingInstrument : INotifyPropertyChanged
    {
        event ProgramChangeInitiated ProgramChangeInitiated;
        event ProgramChangeCompleted ProgramChangeCompleted;

        event ConnectionProgressChanged ConnectionProgressChanged;

        event BatteryLowMelodyPlayed BatteryLowMelodyPlayed;

        event EventHandler<RSSIUpdatedEventArgs> RSSIUpdated;

        event GetAllGainDataArrayAsync OnGetAllGainDataArrayAsync;
        event GetADLInfoAsync OnGetADLInfoAsync;
        event GetChallengeResponseAsync OnGetChallengeResponseAsync;
        event GetDeviceHistoryRecordAsync OnGetDeviceHistoryRecordAsync;
        event ApplyRemoteFineTuningPackageAsync OnApplyRemoteFineTuningPackageAsync;

        string UUID { get; }

        HearingInstrumentSide Side { get; }

        HearingInstrumentState State { get; }

        bool IsInUse { get; }

        double ConnectingProgress { get; }

        RSSIInfo RSSI { get; }

        HearingInstrumentInfo Info { get; }

        /// <summary>
        /// Battery level as a byte; IsBatteryLevelLow gives the low flag.
        /// </summary>
        byte BatteryLevel { get; }

        byte[] FittingData { get; }

        bool IsBatteryLevelLow { get; }

        bool BatteryChargingSupported { get; }

        HIBatteryChargerState BatteryChargerState { get; }
        
        /// <summary>
        /// Low level bond state as the instrument reports it.
        /// </summary>
        HILLBondState LLBondState { get; }

        IReadOnlyList<IProgram> AllPrograms { get; }

        IReadOnlyList<IProgram> ManualPrograms { get; }

        IReadOnlyList<IProgram> StreamingPrograms { get; }

        IReadOnlyList<IProgram> AutoPrograms { get; }

        IReadOnlyList<IProgram> StdFeaturesPrograms { get; }

        IReadOnlyList<IProgram> FittedPrograms { get; }

        /// <summary>
        /// Count of fitted manual programs, at most 255.
        /// </summary>
        byte NbOfFittedManualPrograms { get; }

        bool HasAutoDAIManualProgram { get; }

        bool HasActiveVent { get; set; }

        IReadOnlyList<IProgram> FittedAutoPrograms { get; }

        IReadOnlyList<IProgram> AvailablePrograms { get; }

        ProgramIndex SelectedProgramIndex { get; set; }

        bool OngoingProgramChange { get; }

        /// <summary>
        /// Changes whenever the available program list changes, for cheap change checks.
        /// </summary>
        uint AvailableProgramsVersion { get; }

        ulong LastFittedId { get; set; }

        /// <summary>
        /// Defaults are the fitted volumes; the settable volumes are the current ones.
        /// </summary>
        Volume DefaultMicrophoneVolume { get; }

        Volume DefaultDeviceVolume { get; }

        Volume MicrophoneVolume { get; set; }

        Volume DeviceVolume { get; set; }

        bool HasDevice { get; }

        bool IsDeviceConnected { get; }

        bool MixInSupported { get; }

        HIMixInState MixInState { get; }

        bool IsStreamingAudio { get; }

        bool IsRemoteControlPaired { get; }

        bool IsBTBPaired { get; }

        bool SatisfyActivated { get; }

        ushort SatisfyProgress { get; }

        bool OngoingSatisfy { get; }

        bool GainInfoEnabled { get; }

        GainInfo GainInfo { get; set; }

        bool EnableStickyVolumeControl { get; set; }

        bool SealingStatus { get; }

        FactoryResetState FactoryResetState { get; set; }

        HearingInstrumentMelody Melody { get; set; }

        HearingInstrumentLed Led { get; set; }

        bool IsRFTEnabled { get; }

        bool IsRFUEnabled { get; }

        Place LastKnownLocation { get; set; }

        // This flag is used to drop property change updates while a batch update is being made, so that PropertyChanged is only invoked once.
        // Used in Settings view to disable position update events.
        bool IsBatchUpdating { get; set; }

        bool IsReceiverInEarSupported { get; set; }

        byte[] ReceiverInEar { get; set; }

        /// <summary>
        /// Gets or sets the data for the patient consent signal
        /// </summary>
        byte[] PatientConsentData { get; set; }

        ActiveVentState ActiveVent { get; set; }

        /// <summary>
        /// Writes data starting at offset; FinalizeStorageOperation ends the write.
        /// </summary>
        Task SetStorageData(byte[] data, int offset = 0);

        /// <summary>
        /// Gets the requested range of loggable data from the device
        /// </summary>
        /// <returns>Array with the requested loggable data</returns>
        Task<byte[]> GetStorageData(int offset = 0);

        /// <summary>
        /// Ends a read or write operation on the device. Requires sending 0xFFFFFFFF in the storage length field.
        /// </summary>
        Task FinalizeStorageOperation();

        /// <summary>
        /// Restores the HI to its factory settings. The operation requires a response and progress is notified via
        /// FactoryResetState.
        /// </summary>
        Task StartFactoryReset();

        IProgram GetProgramForIndex(ProgramIndex programIndex);

        IProgram GetSelectedProgram();

        bool IsSelectedProgramAtFittedValues();

        /// <summary>
        /// Playing a melody is the default; pass false to reset silently.
        /// </summary>
        void ResetSelectedProgramToFittedValues(bool playMelody = true);

        uint[] GetNativeEnvironmentIdsArray();
        byte[] GetAllStdFeaturesArray();

        void SetGainInfo(GainInfo gainInfoParam, bool playMelody = true);

        /// <summary>
        /// The persist flag chooses whether the id is also stored on the device.
        /// </summary>
        void SetLastFittedId(ulong id, bool persist);

        // This flag is needed, because the RFT is applyied asynchronously, and operations that might affect the outcome must be omitted while it is in progress.
        bool ApplyingRemoteFineTuningPackage { get; }

        /// <summary>
        /// Default mask takes all settings; a narrower mask limits what ApplySnapshot can restore.
        /// </summary>
        HearingInstrumentSnapshot CreateSnapshot(SnapshotContents settingMask = SnapshotContents.All);

        Task ApplySnapshot(HearingInstrumentSnapshot snapshot);

        Task PersistLastFittedID();

        Task PersistGains();

        Task PersistFeatures();

        // These two can be used directly or via its OnGetAllGainDataArray event
        Task<byte[]> GetAllGainDataArrayAsync();

        // These two can be used directly or via its OnGetADLInfo event
        Task<ADLInfo> GetADLInfoAsync();

        // These two can be used directly or via its OnGetChallenge event
        Task<byte[]> GetChallengeResponseAsync(byte[] challenge);
        /// <summary>
        /// Same challenge style as GetChallengeResponseAsync; GettingDeviceHistoryRecord is true
        /// while it runs.
        /// </summary>
        Task<byte[]> GetDeviceHistoryRecordAsync(byte[] challenge);


        bool GettingDeviceHistoryRecord { get; }

        /// <summary>
        /// Apply a Remote Fine Tuning package set onto the hearing instrument, also note this will start and end insitu session.
        /// </summary>
        /// <param name="remoteFineTuningPackageData">The package of data that the FittingSoftware should apply.</param>
        /// <param name="progressObserver">An observer of progress, that will be notified with increasing progress between 0.0 and 1.0.</param>
        /// <param name="token">Cancellation token, useful for cancelling the procedure externally.</param>
        Task ApplyRemoteFineTuningPackageAsync(RemoteFineTuningPackageData remoteFineTuningPackageData,
            IProgress<double> progressObserver = null, CancellationToken? token = null);

        /// <summary>
        /// Apply a Remote Fine Tuning package set onto the hearing instrument, also note this will start and end insitu session.
        /// </summary>
        /// <param name="rftInitialAuthenticationPackage">Initializes a new RFT session.</param>
        /// <param name="encryptedFittingBlock">The package of parameters that the fittingsw should apply.</param>
        /// <param name="progressObserver">An observer of progress, that will be notified with increasing progress between 0.0 and 1.0.</param>
        /// <param name="token">Cancellation token, useful for cancelling the procedure externally.</param>
        [Obsolete("Use Task ApplyRemoteFineTuningPackageAsync(RemoteFineTuningPackageData remoteFineTuningPackageData, IProgress<double> progressObserver = null, CancellationToken? token = null) instead.")]
        Task ApplyRemoteFineTuningPackageAsync(byte[] rftInitialAuthenticationPackage, byte[] encryptedFittingBlock,
            IProgress<double> progressObserver = null, CancellationToken? token = null);

        /// <summary>
        /// Opens an in situ session; call Exit on the result to end it.
        /// </summary>
        Task<IInsituApplication> StartInsituAsync();
    }
}
