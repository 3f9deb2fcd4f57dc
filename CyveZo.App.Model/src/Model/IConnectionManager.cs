using BLE;
using BLE.HI;
using System;
using System.Threading.Tasks;

namespace Model
{
    /// <summary>
    /// State of the DiscoverManager in the ConnectionManager
    /// </summary>
    public enum ConnectionManagerDiscoverState
    {
        /// <summary>
        /// Starting state before discovery has chosen a path.
        /// </summary>
        Undecided,
        Initialising,
        DiscoverKnownHIs,
        DiscoverUnknownHIs,
        Idle,
        /// <summary>
        /// Discovery given up (the entry flow's reboot instructions start on it); a state of its
        /// own, which this model never sets: its Idle ends every discovery, a successful one too.
        /// </summary>
        IdleEnded,
        ConnectedToSystem = Idle,
        DiscoverSuccess = Idle,
        DISCOVERING = DiscoverKnownHIs,
        Discovering = DiscoverKnownHIs,
        Scanning = DiscoverUnknownHIs,
        WaitingForNewConnection = DiscoverUnknownHIs,
        NONE = Undecided,
        None = Undecided
    }
    
    /// <summary>
    /// NotIdle is reported while discovering; the other values explain why discovery stopped.
    /// </summary>
    public enum ConnectionManagerDiscoverIdleStatus
    {
        NotIdle,
        OkCompleteSystem,
        FailedBluetoothOff,
        FailedNoPairedHIs,
        FailedUnsupportedHIs,
        FailedTrustedBondAuthNotAccepted,
        FailedTrustedBondAuthBlocked,
        FailedHIsDisconnected,
        FailedUnexpectedError,
        FailedTimeout,
        HEARING_SYSTEM_RETRIEVAL_FAILED,
        NoCentralsFound,
        NotConnectableToAnyHI,
        NotConnectableToLeftHI,
        NotConnectableToRightHI,
        StatusFitnotCompleted,
        StatusOnlyVerifing,
        UNKNOWN,
        BLE_RECEIVER_NOT_STARTED = FailedBluetoothOff,
        Completed = OkCompleteSystem,
        Successful = OkCompleteSystem,
        DiscoverTimeoutWhilePairing = FailedTimeout,
        Error = FailedUnexpectedError,
        ErrorBluetoothOff = FailedBluetoothOff,
        ErrorHIs = FailedUnsupportedHIs,
        ErrorNotPaired = FailedNoPairedHIs,
        GeneralUnknownError = FailedUnexpectedError,
        HEARING_SYSTEM_DISCONNECTED = FailedHIsDisconnected,
        HEARING_SYSTEM_PAIRED_TO_OTHER_DEVICE = FailedTrustedBondAuthBlocked,
        HINotPaired = FailedNoPairedHIs,
        HIsAreDisconnected = FailedHIsDisconnected,
        INTERNAL_ERROR = FailedUnexpectedError,
        INVALID_BLE_STATE = FailedBluetoothOff,
        NONE = NotIdle,
        None = NotIdle,
        NotSet = NotIdle,
        NO_HEARING_SYSTEMS_PAIRED = FailedNoPairedHIs,
        Undefined = NotIdle
    }

    /// <summary>
    /// Phases in order while building a trusted bond; the instrument reboots and reconnects before
    /// TrustedConnected.
    /// </summary>
    public enum ConnectionManagerTrustedBondPhase
    {
        None,
        Connecting,
        NotTrustedConnected,
        StartingTrustedBond,
        WaitingForBoot,
        BootingDisconnected,
        BootingNotTrustedConnected,
        TrustedConnected,
        ERROR,
        OutOfBondRange,
        RequestTooSlow,
        StepFourCompleted,
        StepEightPhoneCheckTrustProfileCompleted,
        Completed,
        Connected = NotTrustedConnected,
        NotConnected = BootingDisconnected,
        ConnectedToNotTrustedInstrument = BootingNotTrustedConnected,
        Done = TrustedConnected,
        OK = TrustedConnected,
        NONE = None,
        REBOOT = WaitingForBoot
    }

    public enum DiscoveredHearingSystemStatus
    {
        Complete,
        IncompleteLeftSideMissing,
        IncompleteRightSideMissing,
        IncompleteBothSidesMissing,
        Pristine,
        Connected = Complete,
        LeftConnected = IncompleteRightSideMissing,
        RightConnected = IncompleteLeftSideMissing,
        NotConnected = IncompleteBothSidesMissing
    }

    public enum DiscoveryAbortReason
    {
        NotAborted,
        TrustedBond,
        SecurityStatus,
        ProductInformation,
        Firmware,
        HearingSystemConfiguration,
        Disconnected,
        Timeout,
        Other
    }

    /// <summary>
    /// Both values come together, so the idle status is only meaningful when the state is Idle.
    /// </summary>
    public delegate void DiscoverStateChanged(ConnectionManagerDiscoverState discoverState, ConnectionManagerDiscoverIdleStatus discoverIdleStatus);
    public delegate void DiscoverProgressChanged(double discoverProgress);
    public delegate void TrustedBondPhaseChanged(ConnectionManagerTrustedBondPhase trustedBondPhase);

    internal delegate void AppStateChanged(bool isActive);

    /// <summary>
    /// Finds, connects and keeps the trusted bond with the hearing instruments of one system.
    /// </summary>
    public interface IConnectionManager
    {
        event DiscoverStateChanged DiscoverStateChanged;
        event DiscoverProgressChanged DiscoverProgressChanged;
        event TrustedBondPhaseChanged TrustedBondPhaseChanged;

        event TrustedBondRequired TrustedBondRequired;
        event TrustedConnectionLost TrustedConnectionLost;
        event EventHandler<BLE.IBLEDevice> BleDeviceConnectionTimeoutEvent;

        ConnectionManagerDiscoverState DiscoverState { get; }

        ConnectionManagerDiscoverIdleStatus DiscoverIdleStatus { get; }

        double DiscoverProgress { get; }

        HearingSystemDescriptor HearingSystemDescriptor { get; }

        ConnectionManagerTrustedBondPhase TrustedBondPhase { get; }

        /// <summary>
        /// Callback to AppMgmt, set this if you want to handle the passcode input in App Management or some other way than the
        /// default X.509 certificate based procedure.
        /// </summary>
        PasscodeRequired OnPasscodeRequired { get; set; }

        /// <summary>
        /// Enable / Disable ConnectionManager, if disabled, forgets current system.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Checks if any hearing instruments are paired at OS level
        /// </summary>
        bool AnyHearingInstrumentsPairedAtOSLevel();

        /// <summary>
        /// Disable connections, any connected HIs will get disconnected.
        /// </summary>
        Task DisableConnections();

        /// <summary>
        /// Resume connections disabled by DisableConnections. 
        /// Attempts to reconnect to forgotten system are re-instantiated when resuming connection.
        /// </summary>
        Task ResumeConnections();

        /// <summary>
        /// Suspend rescanning, usually needed when App goes inactive / enters background.
        /// </summary>
        void SuspendDiscovery();

        /// <summary>
        /// Resume rescanning, usually needed when App becomes active after inactive / backgrounded.
        /// </summary>
        void ResumeDiscovery();

        /// <summary>
        /// True from SuspendDiscovery until ResumeDiscovery.
        /// </summary>
        bool DiscoverySuspended();

        /// <summary>
        /// Suspend connection manager from potential events taking place in CM, usually needed when App goes inactive / enters background.
        /// </summary>
        void SuspendConnectionManager();

        /// <summary>
        /// Resume connection manager from potential events taking place in CM, usually needed when App becomes active after inactive / backgrounded.
        /// </summary>
        void ResumeConnectionManager();

        /// <summary>
        /// Forget current system, clear and stop discovery, reset state / progress, trigger discovery.
        /// </summary>
        Task Reset(bool descriptorState, bool discoverState);

        /// <summary>
        /// Forget current system, clear and stop discovery, reset state / progress.
        /// </summary>
        /// <param name="force">Force or not forgetting, this feature is experimental at best and should be tested extensively</param>
        void ForgetSystem(bool force = false);

        /// <summary>
        /// Trigger attempt to discover HI system.
        /// </summary>
        void TriggerDiscoveryAttempt(bool retryIfNoPairedHIsFound = false, Guid? seededDeviceIdLeft = null, Guid? seededDeviceIdRight = null);

        /// <summary>
        /// Checks if the connection manager is in the process of discovering a system required to fulfil the 'trusted bond' - or just seeking discovery
        /// </summary>
        bool OngoingDiscovery();

        /// <summary>
        /// Disconnects the current instruments without the connection disabling done by
        /// DisableConnections.
        /// </summary>
        Task DisconnectAsync();

        /// <summary>
        /// Gets the IHIPlatformBinding for the given IHearingInstrument, only usable for debug/hitest
        /// </summary>
        /// <param name="hearingInstrument">To find IHIPlatformBinding for</param>
        IHIPlatformBinding GetHIPlatformBindingForHI(IHearingInstrument hearingInstrument);

        /// <summary>
        /// Clears stored bond data, so the next connection needs a new trusted bond.
        /// </summary>
        void ClearTrustedBondInformation();

        /// <summary>
        /// Null when no bond is stored for the given device id.
        /// </summary>
        TrustedBondInformation? GetTrustedBondInformation(Guid uuid);
    }
}
