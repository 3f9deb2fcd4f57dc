/*
 * Runs a firmware update of one hearing instrument over BLE. It validates the request, stores
 * recovery info, switches the instrument into DFU mode, scans for and connects the DFU device, and
 * bonds with it. It then discovers the MTU and properties, writes the certificate and chunks as
 * MTU-sized packets, confirms completion and reboots the instrument. Every step reads and writes
 * shared fields (current instrument, DFU device, platform, notify and command properties), so the
 * steps must run in this order. Stored recovery info is rewritten whenever IsInDFUMode or
 * CriticalChangesMade changes, so an interrupted update can be resumed. A second entry point
 * reuses the same steps to reboot both binaural instruments, swapping each side's objects into the
 * shared fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.BLE;
using CyveZo.App.Common;
using CyveZo.App.Common.Logging;
using CyveZo.App.HI;
using CyveZo.App.HI.DFU;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using CyveZo.App.Tracing;
using CyveZo.App.Model.Managers.DFUScanningManager;
using CyveZo.App.Model.MobileDevice;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using Timer = CyveZo.App.Common.Timer;

namespace CyveZo.App.Model.FirmwareUpdate
{
  /// <summary>
  /// Handles one update at a time: ApplyFirmwareUpdateAsync is refused while the progress phase is
  /// not Idle, and the private steps pass their results through fields rather than through return
  /// values.
  /// </summary>
  public class FirmwareUpdateManager : IFirmwareUpdateManager
  {
    private static readonly ILogger logger = LogProvider.LogManager.GetLogger<FirmwareUpdateManager>();

    #region Constants
    /// <summary>
    /// Single-byte codes that WriteCommand sends to the PlatformCommand property; the abort,
    /// complete and restart codes drive the reset, completion and reboot steps.
    /// </summary>
    private const byte DFUCommandUpdateAbort = 1;
    private const byte DFUCommandUpdateComplete = 2;
    private const byte DFUCommandRestart = 3;
    private const byte DFUCommandStatus = 4;
    private const byte DFUCommandBatteryLevel = 5;
    private const byte DFUCommandFirmwareVersion = 6;
    /// <summary>
    /// Notification layout as read here: anything shorter than 4 bytes is ignored, and a status
    /// notification is exactly 6 bytes, with its type byte at index 2 and its status byte at index
    /// 4.
    /// </summary>
    private const byte DFUNotifyResponseLength = 4;
    private const byte DFUNotifyResponseDFUStatusLength = 6;
    private const byte DFUNotifyResponseTypeOffset = 2;
    private const byte DFUNotifyResponseStatusOffset = 4;
    private const byte DFUNotifyResponseTypeWaiting = 1;
    private const byte DFUNotifyResponseTypeBatteryLevel = 3;
    private const byte DFUNotifyResponseTypeFirmwareVersion = 4;
    private const byte DFUNotifyResponseTypeDFUStatus = 32;
    /// <summary>
    /// Status byte values; after each write only RequestNextData counts as success, and after the
    /// update-complete command only AllChecksPassed does; every other value ends the update with a
    /// failure.
    /// </summary>
    private const byte DFUNotifyResponseStatusOK = 0;
    private const byte DFUNotifyResponseStatusRequestNextData = 1;
    private const byte DFUNotifyResponseStatusForcedDFU = 2;
    private const byte DFUNotifyResponseStatusInvalid4KCert = 3;
    private const byte DFUNotifyResponseStatusInvalidRadioCert = 4;
    private const byte DFUNotifyResponseStatusInvalidDSPCert = 5;
    private const byte DFUNotifyResponseStatusInvalidOSCert = 6;
    private const byte DFUNotifyResponseStatusInvalidAlgoCert = 7;
    private const byte DFUNotifyResponseStatusInvalidLewisCert = 8;
    private const byte DFUNotifyResponseStatusCertMismatch = 9;
    private const byte DFUNotifyResponseStatusRadioCertMismatch = 10;
    private const byte DFUNotifyResponseStatusRadioVersionMismatch = 11;
    private const byte DFUNotifyResponseStatusIllegalVersion = 12;
    private const byte DFUNotifyResponseStatusIllegalAddress = 13;
    private const byte DFUNotifyResponseStatusAllChecksPassed = 14;
    private const byte DFUNotifyResponseStatusInvalidGATTCRC = 15;
    #endregion Constants

    #region Private fields
    /// <summary>
    /// Hearing model, BLE, platform, scanning and connection services injected through the
    /// constructor; _hearingSystemLive is taken from the model once, at construction.
    /// </summary>
    private IHearingModel _hearingModel;
    private IHearingSystem _hearingSystemLive;
    private IBLEManager _bleManager;
    private IHIPlatformDeviceManager _platformDeviceManager;
    private readonly IDfuScanningManager _dfuScanningManager;
    private IConnectionManager _connectionManager;
    private readonly IMobileDeviceCapabilities _mobileDeviceCapabilities;
    /// <summary>
    /// Instrument being worked on; set by GetHIModeAsync, ApplyFirmwareUpdateAsync and the binaural
    /// reboot loop, and read by the recovery info writer and the state change handlers.
    /// </summary>
    private IHearingInstrument hearingInstrument;
    /// <summary>
    /// Bond used by EstablishTrustedBond and written into recovery info; both read it through
    /// .Value, so it must be set before IsInDFUMode or CriticalChangesMade change.
    /// </summary>
    private TrustedBondInformation? trustedBondInformation;
    private FirmwareUpdateData firmwareUpdateData;
    /// <summary>
    /// Byte totals over the certificate plus all chunks; the written count grows as each packet is
    /// prepared and feeds the writing-phase progress.
    /// </summary>
    private int totalNbOfBytesToWrite;
    private int totalNbOfBytesWritten;
    private IProgress<FirmwareUpdateProgress> progressObserver;
    private IBLEDevice _dfuDevice;
    private IHIPlatform dfuPlatform;
    /// <summary>
    /// Payload bytes per BLE write, derived from the MTU read in DiscoverDFUPlatform.
    /// </summary>
    private int mtuSize;
    private PlatformNotify dfuPlatformNotifyProperty;
    private PlatformCommand dfuPlatformCommandProperty;
    /// <summary>
    /// Copied from stored recovery info; when a resumed update finds the instrument outside Normal
    /// state, this makes ApplyFirmwareUpdateAsync abort the instrument's pending DFU state first.
    /// </summary>
    private bool needsRebootInDFUMode;
    /// <summary>
    /// When true, the write and completion steps only delay and fake successful statuses, and
    /// simulatedError selects which failure to raise instead.
    /// </summary>
    private bool simulationMode;
    private readonly ITracer _tracer;
    /// <summary>
    /// Set only after a full successful update; RebootHearingInstrumentsSimultaneouslyAsync refuses
    /// to run while it is false.
    /// </summary>
    private bool _didCompleteApplyFirmwareUpdateAsync;
    private FirmwareUpdateManagerState firmwareUpdateManagerState;
    /// <summary>
    /// Backing fields for IsInDFUMode and CriticalChangesMade; the property setters persist
    /// recovery info, while assigning the fields directly does not.
    /// </summary>
    private bool isInDFUMode;
    private bool criticalChangesMade;
    /// <summary>
    /// Set by the notify handler during UpdateCompleted when the instrument reports
    /// AllChecksPassed.
    /// </summary>
    private bool updateCompletedSucceeded;
    private FirmwareUpdateProgressHelper progressHelper = new FirmwareUpdateProgressHelper();
    private FirmwareUpdateManagerFirmwareUpdateIdleStatus simulatedError = FirmwareUpdateManagerFirmwareUpdateIdleStatus.Ok;
    /// <summary>
    /// Retry budget for ConnectDFUDevice, shared across calls; ApplyFirmwareUpdateAsync sets it
    /// back to 5 just before its main connect.
    /// </summary>
    private int _maxConnectTry = 5;
    /// <summary>
    /// Retry budget for ReconnectWithDelay; WaitForHIConnected sets it back to 5 before each use.
    /// </summary>
    private int _maxConnectTryAfterInstallation = 5;
    #endregion Private fields

    #region Internal properties
    private ManualResetEvent updateCompletedMRE;
    /// <summary>
    /// Created on first use and shared between UpdateCompleted, its timer and the notify handler;
    /// it is reset before each wait.
    /// </summary>
    private ManualResetEvent UpdateCompletedMRE
    {
      get
      {
        if (updateCompletedMRE == null)
          updateCompletedMRE = new ManualResetEvent(false);
        return updateCompletedMRE;
      }
    }

    private ManualResetEvent waitForHIConnectedMRE;
    /// <summary>
    /// Shared by WaitForHIConnected, the failure path in ApplyFirmwareUpdateHandleException and
    /// both PropertyChanged handlers that signal it.
    /// </summary>
    private ManualResetEvent WaitForHIConnectedMRE
    {
      get
      {
        if (waitForHIConnectedMRE == null)
          waitForHIConnectedMRE = new ManualResetEvent(false);
        return waitForHIConnectedMRE;
      }
    }
    #endregion Internal properties

    #region Constructor
    public FirmwareUpdateManager(
      IHearingModel hearingModel,
      IBLEManager bleManager,
      IHIPlatformDeviceManager platformDeviceManager,
      IConnectionManager connectionManager,
      IMobileDeviceCapabilities mobileDeviceCapabilities,
      IDfuScanningManager dfuScanningManager)
    {
      // Blocks on the singleton task until the tracer is available, before any argument is
      // checked.
      var tracerTask = Singleton.Get<ITracer>();
      tracerTask.Wait();
      _tracer = tracerTask.Result;

      logger.Debug("FirmwareUpdateManager Constructor");

      // Each service must be non-null, or ArgumentNullException is thrown; the live hearing system
      // is read from the model right after it is checked.
      _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
      _hearingSystemLive = _hearingModel.LiveHearingSystem;
      _bleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
      _dfuScanningManager = dfuScanningManager ?? throw new ArgumentNullException(nameof(dfuScanningManager));
      _platformDeviceManager = platformDeviceManager ?? throw new ArgumentNullException(nameof(platformDeviceManager));
      _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
      _mobileDeviceCapabilities = mobileDeviceCapabilities ?? throw new ArgumentNullException(nameof(mobileDeviceCapabilities));

      // we need to re-emit all events from the help class FirmwareUpdateProgressHelper
      progressHelper.OnProgressChanged += firmwareUpdateProgress =>
      {
        // Each helper progress change is raised as FirmwareUpdateProgressChanged and also reported
        // to the observer passed to the current ApplyFirmwareUpdateAsync call, if one was given.
        FirmwareUpdateProgressChanged?.Invoke(firmwareUpdateProgress);
        progressObserver?.Report(firmwareUpdateProgress);
      };

      // Runs last, so the starting state reflects stored recovery info; no handlers exist yet at
      // this point, which is why the recovery event's add accessor replays it to later
      // subscribers.
      SetupRecoveryInfoState();
    }
    #endregion Constructor

    #region Public events
    public event FirmwareUpdateManagerStateChanged FirmwareUpdateManagerStateChanged;
    private event FirmwareUpdateRecoveryRequired firmwareUpdateRecoveryRequired;
    /// <summary>
    /// Adding a handler while the state is AwaitingRecovery invokes the event at once with the
    /// stored info; the call goes through the combined delegate, so every handler subscribed at
    /// that moment receives it. It relies on stored info being present, since .Value is read.
    /// </summary>
    public event FirmwareUpdateRecoveryRequired FirmwareUpdateRecoveryRequired
    {
      add
      {
        firmwareUpdateRecoveryRequired += value;

        // Verifies if the event handler added is the first one is being added after the event has been raised.
        // Raises the event right away in such case.
        if (FirmwareUpdateManagerState == FirmwareUpdateManagerState.AwaitingRecovery)
          firmwareUpdateRecoveryRequired(GetFirmwareUpdateRecoveryInfo().Value);
      }
      remove
      {
        firmwareUpdateRecoveryRequired -= value;
      }
    }
    public event FirmwareUpdateProgressChanged FirmwareUpdateProgressChanged;
    public event EventHandler FirmwareUpdateCompleted;
    #endregion Public events

    #region Public properties
    /// <summary>
    /// The setter only acts on a real change, raising FirmwareUpdateManagerStateChanged first and
    /// then, when entering AwaitingRecovery, FirmwareUpdateRecoveryRequired with the stored info.
    /// </summary>
    public FirmwareUpdateManagerState FirmwareUpdateManagerState
    {
      get => firmwareUpdateManagerState;
      internal set
      {
        logger.Trace("FirmwareUpdateManager SetFirmwareUpdateManagerState: {0}", value);

        if (value != firmwareUpdateManagerState)
        {
          firmwareUpdateManagerState = value;
          if (FirmwareUpdateManagerStateChanged != null) FirmwareUpdateManagerStateChanged(FirmwareUpdateManagerState);

          // Verifies if the event is raised while it can (event contract)
          if (firmwareUpdateRecoveryRequired != null && firmwareUpdateManagerState == FirmwareUpdateManagerState.AwaitingRecovery)
            firmwareUpdateRecoveryRequired(GetFirmwareUpdateRecoveryInfo().Value);
        }
      }
    }

    /// <summary>
    /// Changing the value rewrites stored recovery info, so the persisted flag follows each switch
    /// into or out of DFU mode.
    /// </summary>
    public bool IsInDFUMode
    {
      get => isInDFUMode;
      private set
      {
        if (value != isInDFUMode)
        {
          isInDFUMode = value;
          UpdateFirmwareUpdateRecoveryInfo();
        }
      }
    }

    /// <summary>
    /// Set to true once the certificate is accepted; the change is persisted so a later recovery
    /// knows the instrument was already modified.
    /// </summary>
    public bool CriticalChangesMade
    {
      get => criticalChangesMade;
      private set
      {
        if (value != criticalChangesMade)
        {
          criticalChangesMade = value;
          UpdateFirmwareUpdateRecoveryInfo();
        }
      }
    }

    /// <summary>
    /// Read-only view of the helper's progress, whose Phase also serves as the busy flag.
    /// </summary>
    public FirmwareUpdateProgress FirmwareUpdateProgress => progressHelper.FirmwareUpdateProgress;

    private FirmwareUpdateManagerFirmwareUpdateIdleStatus firmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.Ok;
    /// <summary>
    /// Outcome of the latest update: NotIdle while running, Ok on success, or the failure status
    /// chosen in ApplyFirmwareUpdateHandleException.
    /// </summary>
    public FirmwareUpdateManagerFirmwareUpdateIdleStatus FirmwareUpdateIdleStatus
    {
      get => firmwareUpdateIdleStatus;
      set
      {
        firmwareUpdateIdleStatus = value;
      }
    }

    #endregion Public properties

    #region Public methods
    /// <summary>
    /// With no stored info the state becomes Idle. With stored info, its DFU flag is kept in
    /// needsRebootInDFUMode and the state becomes AwaitingRecovery, which raises the recovery event
    /// for any subscribers.
    /// </summary>
    public void SetupRecoveryInfoState()
    {
      FirmwareUpdateRecoveryInfo? recoveryInfoResult = FirmwareUpdateRecoveryInfo.Get();
      if (!recoveryInfoResult.HasValue)
      {
        FirmwareUpdateManagerState = FirmwareUpdateManagerState.Idle;
        return;
      }

      needsRebootInDFUMode = recoveryInfoResult.Value.IsInDFUMode;
      FirmwareUpdateManagerState = FirmwareUpdateManagerState.AwaitingRecovery;
    }

    /// <summary>
    /// Returns null outside AwaitingRecovery even if info is still stored, so callers only see
    /// recovery data while a recovery is pending.
    /// </summary>
    public FirmwareUpdateRecoveryInfo? GetFirmwareUpdateRecoveryInfo()
    {
      if (FirmwareUpdateManagerState != FirmwareUpdateManagerState.AwaitingRecovery)
        return null;

      return FirmwareUpdateRecoveryInfo.Get();
    }

    /// <summary>
    /// Looks up the instrument named in the recovery info; outside AwaitingRecovery, or without
    /// stored info, the answer is HINotFound and nothing is scanned.
    /// </summary>
    public async Task<FirmwareUpdateManagerHIMode> GetFirmwareUpdateRecoveryHIModeAsync(bool awaitConnectedStateInNormalMode = true)
    {
      if (FirmwareUpdateManagerState != FirmwareUpdateManagerState.AwaitingRecovery)
        return FirmwareUpdateManagerHIMode.HINotFound;

      FirmwareUpdateRecoveryInfo? recoveryInfoResult = GetFirmwareUpdateRecoveryInfo();
      if (recoveryInfoResult.HasValue)
        return await GetHIModeAsync(recoveryInfoResult.Value.HIID, awaitConnectedStateInNormalMode);

      return FirmwareUpdateManagerHIMode.HINotFound;
    }

    public Task<FirmwareUpdateManagerHIMode> GetFirmwareUpdateHIModeAsync(byte[] hiid, bool awaitConnectedStateInNormalMode = true, CancellationToken cancellationToken = default(CancellationToken))
    {
      return GetHIModeAsync(hiid, awaitConnectedStateInNormalMode, cancellationToken);
    }

    /// <summary>
    /// Decides how the instrument can be reached. Not in use gives HINotFound; Disconnected
    /// triggers a DFU scan; Normal gives normal mode; Connecting is waited on unless
    /// awaitConnectedStateInNormalMode is false, in which case it is reported as normal mode.
    /// </summary>
    private async Task<FirmwareUpdateManagerHIMode> GetHIModeAsync(byte[] hiid, bool awaitConnectedStateInNormalMode, CancellationToken cancellationToken = default(CancellationToken))
    {
      if (hiid == null)
        throw new ArgumentNullException(nameof(hiid));
      // The HIID must be exactly 20 bytes; the same check guards ApplyFirmwareUpdateAsync.
      if (hiid.Length != 20)
        throw new ArgumentException(string.Format("Length of {0} must be {1}", nameof(hiid), 20), nameof(hiid));

      hearingInstrument = _hearingSystemLive.InstrumentWithHIID(hiid);
      // A null lookup and an instrument not in use are both reported as HINotFound.
      if (hearingInstrument?.InUse != true)
        return FirmwareUpdateManagerHIMode.HINotFound;

      if (hearingInstrument.State == HearingInstrumentState.Disconnected)
      {
        // One token source covers both awaits: 10 s for the Bluetooth state query, then
        // CancelAfter restarts the 10 s window for the scan.
        CancellationTokenSource fromTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        if (await _bleManager.GetStateAsync(fromTimeout.Token) != BLEState.On)
          throw new InvalidStateException("Bluetooth manager not in expected state");

        fromTimeout.CancelAfter(TimeSpan.FromSeconds(10));
        // A device found here is kept in _dfuDevice and the instrument is reported as already in
        // DFU mode.
        _dfuDevice = await _dfuScanningManager.StartDfuScanning(hearingInstrument, fromTimeout.Token);
        if (_dfuDevice != null)
          return FirmwareUpdateManagerHIMode.HIFoundInDFUMode;

        // If HI was found before timeout in _dfuScanningManager.StartDfuScanning
        // and the HI was not in DFU mode then it could be in state Connecting.
        // Then we have to check if the HI instrument is back in the Disconnected state,
        // which means that no HI device was found:
        if (hearingInstrument.State == HearingInstrumentState.Disconnected)
          return FirmwareUpdateManagerHIMode.HINotFound;
      }

      // With awaitConnectedStateInNormalMode false, a Connecting instrument also counts as normal
      // mode without waiting.
      if (hearingInstrument.State == HearingInstrumentState.Normal || !awaitConnectedStateInNormalMode)
        return FirmwareUpdateManagerHIMode.HIFoundInNormalMode;

      // here we are waiting for the instrument to go into Normal (connected) state (or for timeout) after reset
      var connectionCompletionSource = new TaskCompletionSource<bool>();
      // Cancellation completes the wait with false, giving HIStillInConnectingMode; with the
      // default token there is no timeout and the wait ends only when State leaves Connecting.
      cancellationToken.Register(() => connectionCompletionSource.TrySetResult(false));
      PropertyChangedEventHandler stateChangedHandler = (sender, e) =>
      {
        if (e.PropertyName == nameof(hearingInstrument.State))
        {
          if (hearingInstrument.State != HearingInstrumentState.Connecting)
            connectionCompletionSource.TrySetResult(true);
        }
      };
      hearingInstrument.PropertyChanged += stateChangedHandler;
      try
      {
        // Checked after subscribing, so a change that happens between the check and the
        // subscription still completes the wait.
        if (hearingInstrument.State != HearingInstrumentState.Connecting)
          // already not connecting
          connectionCompletionSource.TrySetResult(true);
        if (!await connectionCompletionSource.Task)
          return FirmwareUpdateManagerHIMode.HIStillInConnectingMode;
      }
      finally
      {
        // The handler is always removed, whether the wait succeeds, is cancelled or throws.
        hearingInstrument.PropertyChanged -= stateChangedHandler;
      }

      // Any state other than Normal after leaving Connecting is reported as DFU mode, including
      // Disconnected.
      return hearingInstrument.State == HearingInstrumentState.Normal ? FirmwareUpdateManagerHIMode.HIFoundInNormalMode : FirmwareUpdateManagerHIMode.HIFoundInDFUMode;
    }

    /// <summary>
    /// Only acts in AwaitingRecovery: stored info is erased first, then the state returns to Idle
    /// without raising the recovery event.
    /// </summary>
    public void CancelFirmwareUpdateRecovery()
    {
      logger.Trace("FirmwareUpdateManager CancelFirmwareUpdateRecovery");

      if (FirmwareUpdateManagerState != FirmwareUpdateManagerState.AwaitingRecovery)
        return;

      ResetFirmwareUpdateRecoveryInfo();
      FirmwareUpdateManagerState = FirmwareUpdateManagerState.Idle;
    }

    /// <summary>
    /// Runs the whole update for the instrument with the given HIID. Any exception inside the try
    /// goes to ApplyFirmwareUpdateHandleException, which cleans up, returns the state to Idle and
    /// rethrows, so callers see the failure only after the cleanup is done.
    /// </summary>
    public async Task ApplyFirmwareUpdateAsync(byte[] hiid, FirmwareUpdateData firmwareUpdateData, IProgress<FirmwareUpdateProgress> progressObserver = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.ApplyFirmwareUpdateAsync start");
      logger.Trace("FirmwareUpdateManager ApplyFirmwareUpdateAsync");
      // Checked before the try, so this rejection skips the failure handler and leaves the running
      // update's state untouched.
      if (progressHelper.FirmwareUpdateProgress.Phase != FirmwareUpdateManagerFirmwareUpdatePhase.Idle)
        throw new InvalidStateException("Firmware update manager can only be activated when it is not already in use");
      try
      {
        #region Preparation
        if (hiid == null)
          throw new ArgumentNullException(nameof(hiid));
        if (hiid.Length != 20)
          throw new ArgumentException(string.Format("Length of {0} must be {1}", nameof(hiid), 20));
        if (firmwareUpdateData == null)
          throw new ArgumentNullException(nameof(firmwareUpdateData));

        // Non-null only while AwaitingRecovery; a resumed update must target the same instrument
        // as the stored info.
        FirmwareUpdateRecoveryInfo? recoveryInfo = GetFirmwareUpdateRecoveryInfo();
        if (recoveryInfo != null)
        {
          if (FirmwareUpdateManagerState != FirmwareUpdateManagerState.AwaitingRecovery)
            throw new InvalidStateException("Firmware update manager recovery info should only be present when awaiting recovery");
          if (!HearingInstrumentInfo.CompareHIIDs(recoveryInfo.Value.HIID, hiid))
            throw new InvalidOperationException("Firmware update must be for the hearing instrument that is awaiting recovery");
        }

        // From here on, any failure leaves the state Idle through the failure handler, even when
        // the call began in AwaitingRecovery.
        FirmwareUpdateManagerState = FirmwareUpdateManagerState.ApplyingFirmwareUpdate;
        // Stored recovery info is cleared first when not resuming, and rewritten by
        // SetFirmwareUpdateRecoveryInfo once the bond information is known. This keeps a resumed
        // update from leaving stale flags behind.
        if (recoveryInfo == null)
          ResetFirmwareUpdateRecoveryInfo();
        this.firmwareUpdateData = firmwareUpdateData;
        // Example: a 1,000-byte certificate and chunks of 4,096 and 2,048 bytes give a total of
        // 7,144 bytes to write.
        InitTotalNbOfBytesToWrite();
        totalNbOfBytesWritten = 0;
        this.progressObserver = progressObserver;
        progressHelper.Prepare(totalNbOfBytesToWrite);
        // NotIdle marks an update in progress until the handler or the success path sets the final
        // status.
        FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.NotIdle;
        progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.Initialising);
        // The backing fields are assigned directly because the property setters would write
        // recovery info, which needs trustedBondInformation, and that is only known later.
        isInDFUMode = false;
        criticalChangesMade = false;

        // These checks run after the Initialising phase has been set; the handler skips its
        // reboot-and-wait block for that phase.
        if (!_hearingModel.RunningInDevice || _hearingModel.DemoMode)
          throw new InvalidOperationException("Firmware update can only be activated when running in live mode on device");
        if (_hearingSystemLive.Configuration == HearingSystemConfiguration.None)
          throw new InvalidOperationException("Firmware update requires known hearing instruments");

        // A null instrument or one that is NotInUse becomes an ArgumentException, reported as
        // FailedWrongArgument.
        hearingInstrument = _hearingSystemLive.InstrumentWithHIID(hiid);
        if (hearingInstrument == null || hearingInstrument.State == HearingInstrumentState.NotInUse)
          throw new ArgumentException("Hearing instrument with provided hiid is not part of current hearing system");

        // The checker returns an exception instead of throwing one; it is thrown here so that its
        // type chooses the idle status in the handler.
        Exception canApplyResult = CanApplyFirmwareUpdate(hearingInstrument, this.firmwareUpdateData);
        if (canApplyResult != null)
        {
          logger.Error(canApplyResult, "CanApplyFirmwareUpdate returned an exception");
          throw canApplyResult;
        }

        // The bond comes from the connection manager, keyed by the instrument UUID; when that
        // returns none, a resumed update falls back to the bond saved in recovery info.
        trustedBondInformation = _connectionManager.GetTrustedBondInformation(new Guid(hearingInstrument.UUID));
        if (trustedBondInformation == null && recoveryInfo != null)
          trustedBondInformation = recoveryInfo.Value.TrustedBondInformation;
        if (trustedBondInformation == null)
          throw new InvalidOperationException("Trusted bond information is not available for hearing instrument");

        // First write of recovery info for this update, with both the DFU and critical-change
        // flags false.
        SetFirmwareUpdateRecoveryInfo();

        progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.SwitchingToDFUMode);
        // The 0.2, 0.4, 0.6 and 1.0 steps of the preparing phase are reported here, in
        // StartDFUMode, FindDFUDevice and DiscoverDFUPlatform, in that order.
        progressHelper.UpdatePreparingPhaseProgress(0.2);
        #endregion Preparation

        // A Connecting instrument is first waited on with the caller's token; the result is only
        // logged, and the branch below then follows the state it ends up in.
        if (hearingInstrument.State == HearingInstrumentState.Connecting)
        {
          FirmwareUpdateManagerHIMode modeResult = await GetFirmwareUpdateHIModeAsync(hiid, true, cancellationToken);
          logger.Trace("Current instrument state during firmware update {0}", modeResult);
        }

        // In normal mode the command to enter DFU mode goes over the normal platform binding, and
        // the scan runs with switchingToDFUMode true, so a miss is reported as
        // FailedHINotFoundInDFUMode.
        if (hearingInstrument.State == HearingInstrumentState.Normal)
        {
          IHIPlatformBinding hiPlatformBinding = _connectionManager.GetHIPlatformBindingForHI(hearingInstrument);
          if (hiPlatformBinding?.HIPlatform == null)
            throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedUnexpectedError);

          await StartDFUMode(hiPlatformBinding.HIPlatform);
          await FindDFUDevice(true);
          // Simulation hook that forces the not-found-in-DFU failure after a successful scan.
          if (simulationMode && simulatedError == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode)
          {
            IsInDFUMode = false;
            throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode);
          }

        }
        else
        {
          // Here we are coming from either a firmware update interruption or an IFU restart.
          logger.Trace(" - HI is probably already in DFU mode");
          // Scanning with false means a miss is reported as FailedHIDisconnected rather than as a
          // failed switch.
          await FindDFUDevice(false);
          if (simulationMode && simulatedError == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode)
          {
            IsInDFUMode = false;
            throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode);
          }

          // On a resumed update whose stored info said DFU mode, the instrument's pending DFU
          // state is aborted and the device is found again before the normal connect sequence.
          if (recoveryInfo != null && needsRebootInDFUMode)
            await ResetHearingInstrumentDFUMode();
        }

        // Restores the full budget, since ResetHearingInstrumentDFUMode may already have used some
        // of it.
        _maxConnectTry = 5;
        // Each step uses fields set by the one before: device, then platform on the DFU service,
        // then bond, then MTU and the notify and command properties.
        await ConnectDFUDevice();
        await CreateAndConnectDFUPlatform();
        await ObtainTrustedBond();
        await DiscoverDFUPlatform();

        progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.WritingCertificate);
        // The certificate is written before any chunk; its acceptance sets CriticalChangesMade.
        await WriteCertificate();

        progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.WritingChunks);
        await WriteChuncks();

        progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.CompletingUpdate);
        // Waits for the instrument's all-checks-passed notification after the update-complete
        // command.
        await UpdateCompleted();

        progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.SwitchingToNormalMode);
        // Sends the restart command; a BLE error here is only logged.
        await RebootHearingInstrument();

        // Cleanup drops the DFU connection and firmwareUpdateData before reconnecting in normal
        // mode; one failure is retried with a second cleanup and wait, and a second failure goes
        // to the outer catch.
        try
        {
          DisconnectAndCleanup();
          await WaitForHIConnected();
        }
        catch (Exception e)
        {
          logger.Error(e, "Exception caught when performing DisconnectAndCleanup and WaitForHIConnected.");
          logger.Trace("WaitForHIConnected failed. Will retry DisconnectAndCleanup and WaitForHIConnected once more.");
          DisconnectAndCleanup();
          await WaitForHIConnected();
        }

        // Stored recovery info is erased only after the instrument is back in Normal state.
        ResetFirmwareUpdateRecoveryInfo();

        // Allows RebootHearingInstrumentsSimultaneouslyAsync from now on.
        _didCompleteApplyFirmwareUpdateAsync = true;
        FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.Ok;
        // The phase returns to Idle before FirmwareUpdateCompleted is raised, so handlers may
        // start another update.
        progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.Idle);
        FirmwareUpdateManagerState = FirmwareUpdateManagerState.Idle;

        FirmwareUpdateCompleted?.Invoke(this, EventArgs.Empty);
      }
      catch (ArgumentNullException e)
      {
        await ApplyFirmwareUpdateHandleException(e);
      }
      catch (ArgumentException e)
      {
        await ApplyFirmwareUpdateHandleException(e);
      }
      catch (InvalidOperationException e)
      {
        await ApplyFirmwareUpdateHandleException(e);
      }
      catch (InvalidStateException e)
      {
        await ApplyFirmwareUpdateHandleException(e);
      }
      catch (FirmwareUpdateException e)
      {
        await ApplyFirmwareUpdateHandleException(e);
      }
      catch (Exception e)
      {
        await ApplyFirmwareUpdateHandleException(e);
      }
    }

    /// <summary>
    /// Maps the exception type to an idle status: argument errors give FailedWrongArgument,
    /// InvalidOperationException gives FailedInvalidOperation, InvalidStateException gives
    /// FailedInvalidState, FirmwareUpdateException keeps its own status, and anything else gives
    /// FailedUnexpectedError. It then tries to bring the instrument back, cleans up and rethrows.
    /// </summary>
    private async Task ApplyFirmwareUpdateHandleException(Exception exception)
    {
      logger.Error(exception, "ApplyFirmwareUpdateAsync");

      if (exception is ArgumentNullException || exception is ArgumentException)
        FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedWrongArgument;
      else if (exception is InvalidOperationException)
        FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedInvalidOperation;
      else if (exception is InvalidStateException)
        FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedInvalidState;
      else if (exception is FirmwareUpdateException)
      {
        FirmwareUpdateIdleStatus = (exception as FirmwareUpdateException).IdleStatus;

        // A disconnect or a failed DFU scan while the BLE adapter is not On is reported as
        // FailedBluetoothOff instead.
        if (FirmwareUpdateIdleStatus == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected ||
            FirmwareUpdateIdleStatus == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode)
        {
          if (_bleManager.State != BLEState.On)
            FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedBluetoothOff;
        }
      }
      else
        FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedUnexpectedError;

      logger.Error("FirmwareUpdateIdleStatus: {0}, IsInDFUMode: {1}, CriticalChangesMade: {2}",
        FirmwareUpdateIdleStatus, IsInDFUMode, CriticalChangesMade);

      // Recovery is only tried for FirmwareUpdateException after the Initialising phase, that is
      // once switching to DFU mode has begun.
      if (exception is FirmwareUpdateException)
      {
        FirmwareUpdateProgress progress = progressHelper.FirmwareUpdateProgress;

        if (progress.Phase != FirmwareUpdateManagerFirmwareUpdatePhase.Initialising)
        {
          // Restart is only sent while in DFU mode; WriteCommand does nothing when the command
          // property was never discovered.
          if (IsInDFUMode)
            await RebootHearingInstrument(false);

          // wait for instrument to connect again and set IsInDFUMode to false
          hearingInstrument.PropertyChanged += HearingInstrumentOnPropertyChangedWaitForHIConnectedException;
          // Waits up to 10 s for Normal; if the instrument is by then Connecting, it has left DFU
          // mode, so the flag is cleared and up to 30 s more are allowed, for a 40 s worst case.
          WaitForHIConnectedMRE.Reset();
          await Task.Run(() => WaitForHIConnectedMRE.WaitOne(10 * 1000));
          if (hearingInstrument.State == HearingInstrumentState.Connecting)
          {
            IsInDFUMode = false;
            await Task.Run(() => WaitForHIConnectedMRE.WaitOne(30 * 1000));
          }
          // Only a Normal state clears the DFU flag here; otherwise the persisted flag keeps its
          // value so a later recovery knows DFU mode may still be active.
          if (hearingInstrument.State == HearingInstrumentState.Normal)
          {
            IsInDFUMode = false;
            logger.Trace("HI is back in Normal mode");
          }
          else if (IsInDFUMode)
          {
            logger.Trace("HI is stuck in DFU mode");
          }
          else
          {
            logger.Trace("HI is disconnected");
          }
          hearingInstrument.PropertyChanged -= HearingInstrumentOnPropertyChangedWaitForHIConnectedException;
        }
      }

      // Runs on every failure, whatever recovery was tried above.
      DisconnectAndCleanup();
      // Returning the phase to Idle lets a new ApplyFirmwareUpdateAsync call pass its busy check.
      progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.Idle, false);
      FirmwareUpdateManagerState = FirmwareUpdateManagerState.Idle;

      // When not simulating and the instrument is no longer in DFU mode, the exception is rebuilt
      // with the same status and progress but RollbackRequired false.
      if (exception is FirmwareUpdateException)
      {
        FirmwareUpdateException firmwareUpdateException = exception as FirmwareUpdateException;
        if (!simulationMode && firmwareUpdateException.RollbackRequired && !IsInDFUMode)
          exception = new FirmwareUpdateException(firmwareUpdateException.IdleStatus, firmwareUpdateException.FailedWithProgress, false);
      }

      // This method always ends by throwing, so the caller of ApplyFirmwareUpdateAsync sees every
      // failure.
      throw exception;
    }

    /// <summary>
    /// True from the first phase change of ApplyFirmwareUpdateAsync until its success or its
    /// failure handler sets the phase back to Idle.
    /// </summary>
    public bool OngoingFirmwareUpdate()
    {
      return FirmwareUpdateProgress.Phase != FirmwareUpdateManagerFirmwareUpdatePhase.Idle;
    }

    /// <summary>
    /// Captures the progress at the moment of failure and the current CriticalChangesMade value.
    /// </summary>
    private FirmwareUpdateException CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus idleStatus)
    {
      return new FirmwareUpdateException(idleStatus, progressHelper.FirmwareUpdateProgress, CriticalChangesMade);
    }

    /// <summary>
    /// Returns an exception describing why the update cannot be applied, or null when it can.
    /// </summary>
    public Exception CanApplyFirmwareUpdate(IHearingInstrument hearingInstrument, FirmwareUpdateData firmwareUpdateData)
    {
      return FirmwareUpdateChecker.CanApplyFirmwareUpdate(hearingInstrument, firmwareUpdateData);
    }
    #endregion Public methods

    #region Private methods
    /// <summary>
    /// Any BLEDeviceException while reading the property, or a null result, becomes
    /// FailedHIDisconnected, so callers can use the returned property without further checks.
    /// </summary>
    private async Task<T> GetProperty<T>(IHIPlatform platform) where T : class, IHIProperty
    {
      T property;
      try
      {
        property = await platform.Get<T>();
      }
      catch (BLEDeviceException e)
      {
        logger.Error(e, "### FirmwareUpdateManager GetProperty exception during Get");
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
      }

      if (property == null)
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);

      return property;
    }

    /// <summary>
    /// Recomputed for each update from the certificate length plus every chunk's ChunkDataLength.
    /// </summary>
    private void InitTotalNbOfBytesToWrite()
    {
      totalNbOfBytesToWrite = 0;
      totalNbOfBytesToWrite += firmwareUpdateData.GetFirmwareCertificateRawData().Length;
      foreach (FirmwareChunkData chunk in firmwareUpdateData.FirmwareChunks)
        totalNbOfBytesToWrite += chunk.ChunkDataLength;
    }

    /// <summary>
    /// Persists a snapshot of side, HIID, bond, DFU flag, critical-change flag and firmware
    /// revision; it needs hearingInstrument set and trustedBondInformation holding a value.
    /// </summary>
    private void FirmwareUpdateRecoveryInfoSet()
    {
      FirmwareUpdateRecoveryInfo.Set(new FirmwareUpdateRecoveryInfo(hearingInstrument.Side, hearingInstrument.Info.HIID, trustedBondInformation.Value, IsInDFUMode, CriticalChangesMade, hearingInstrument.Info.FirmwareRevision));
    }

    /// <summary>
    /// Both this method and UpdateFirmwareUpdateRecoveryInfo write the same snapshot and differ
    /// only in their log text.
    /// </summary>
    private void SetFirmwareUpdateRecoveryInfo()
    {
      logger.Trace("FirmwareUpdateManager SetFirmwareUpdateRecoveryInfo");
      FirmwareUpdateRecoveryInfoSet();
    }

    private void UpdateFirmwareUpdateRecoveryInfo()
    {
      logger.Trace("FirmwareUpdateManager UpdateFirmwareUpdateRecoveryInfo");
      FirmwareUpdateRecoveryInfoSet();
    }

    /// <summary>
    /// Erases stored info; GetFirmwareUpdateRecoveryInfo then returns null even while
    /// AwaitingRecovery.
    /// </summary>
    private void ResetFirmwareUpdateRecoveryInfo()
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.ResetFirmwareUpdateRecoveryInfo start");
      logger.Trace("FirmwareUpdateManager ResetFirmwareUpdateRecoveryInfo");
      FirmwareUpdateRecoveryInfo.Reset();
    }

    /// <summary>
    /// Failing to get the property ends the update as FailedHIDisconnected, but a BLE error from
    /// the command itself is only logged; success is judged afterwards by whether FindDFUDevice
    /// finds the device.
    /// </summary>
    private async Task StartDFUMode(IHIPlatform hiPlatform)
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.StartDFUMode start");
      logger.Trace("FirmwareUpdateManager StartDFUMode");
      progressHelper.UpdatePreparingPhaseProgress(0.4);

      GNStartDFU startDFUProperty = await GetProperty<GNStartDFU>(hiPlatform);
      try
      {
        await startDFUProperty.StartDFUMode();
      }
      catch (BLEDeviceException e)
      {
        logger.Error(e, "FirmwareUpdateManager StartDFUMode exception ignored during StartDFUMode");
      }
    }

    /// <summary>
    /// Scans for up to 30 s; a miss throws FailedHINotFoundInDFUMode when switching and
    /// FailedHIDisconnected otherwise, and a hit sets IsInDFUMode, which persists recovery info.
    /// </summary>
    private async Task FindDFUDevice(bool switchingToDFUMode)
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.FindDFUDevice start");
      logger.Trace("FirmwareUpdateManager FindDFUDevice SwitchingToDFUMode: {0}", switchingToDFUMode);
      progressHelper.UpdatePreparingPhaseProgress(0.6);

      CancellationTokenSource fromTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
      _dfuDevice = await _dfuScanningManager.StartDfuScanning(hearingInstrument, fromTimeout.Token);
      if (_dfuDevice == null)
      {
        if (switchingToDFUMode)
          throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode);
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
      }

      IsInDFUMode = true;
    }

    /// <summary>
    /// Connects with a 5 s timeout, passing true for the second argument when the Android
    /// connection method is required. A disconnect exception fails at once; other BLE errors fall
    /// through to the state check, which retries after a 6 s grace period.
    /// </summary>
    private async Task ConnectDFUDevice()
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.ConnectDFUDevice start");
      logger.Trace("FirmwareUpdateManager ConnectDFUDevice");
      try
      {
        // Automatic reconnect is turned off so the retry logic here decides when to connect again.
        _dfuDevice.ReconnectOnDisconnect = false;
        await _dfuDevice.Connect(5000, _mobileDeviceCapabilities.RequiredConnectionMethod == ConnectionMethod.Android);
        logger.Trace("Device state after connect attempt _dfuDevice.state : " + _dfuDevice.State.ToString());
      }
      catch (BLEDeviceDisconnectedException e)
      {
        logger.Error(e, "ConnectDFUDevice exception during dfuDevice.Connect");
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
      }
      catch (BLEDeviceException e)
      {
        logger.Error(e, "ConnectDFUDevice exception during dfuDevice.Connect");
      }

      if (_dfuDevice.State == BLEDeviceState.Connected)
      {
        logger.Trace("DFU device connected");
      }
      else
      {
        // Example starting at 5: failed checks see 5, 4, 3, 2, 1 and then 0, so the connection is
        // tried six times before FailedHIDisconnected is thrown.
        if (_maxConnectTry == 0)
        {
          logger.Warn("Going to throw FailedHIDisconnected exception after trying to connect 5 times");
          throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
        }
        _maxConnectTry--;
        await Task.Delay(6000);
        if (_dfuDevice.State == BLEDeviceState.Connected)
        {
          logger.Warn("DFU device connected after waiting for 6 seconds");
          return;
        }
        await ConnectDFUDevice();
      }
    }

    /// <summary>
    /// Connects a platform restricted to the DFU service; a null platform or one that is not
    /// Connected ends the update as FailedHIDisconnected.
    /// </summary>
    private async Task CreateAndConnectDFUPlatform()
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.CreateAndConnectDFUPlatform start");
      logger.Trace("FirmwareUpdateManager CreateAndConnectDFUPlatform");
      dfuPlatform = null;
      try
      {
        dfuPlatform = await _platformDeviceManager.Connect(_dfuDevice, new List<Guid> { GNConstants.DFUService });
      }
      catch (BLEDeviceDisconnectedException e)
      {
        logger.Error(e, "CreateAndConnectDFUPlatform exception during platformDeviceManager");
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
      }
      catch (BLEDeviceException e)
      {
        logger.Error(e, "CreateAndConnectDFUPlatform exception during platformDeviceManager");
      }

      if (dfuPlatform != null && dfuPlatform.State == HIPlatformConnectionState.Connected)
        logger.Trace(" - DFU platform created and connected - State: {0}", dfuPlatform.State);
      else
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
    }

    /// <summary>
    /// Bonds with the DFU platform, choosing each pass between CreateTrustedBondForDFU and
    /// EstablishTrustedBond with the saved bond. Auth errors, BLE read errors and BLE write errors
    /// are retried; after the loop the platform must be in TrustedBondEstablished state.
    /// </summary>
    private async Task ObtainTrustedBond()
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.ObtainTrustedBond start");
      logger.Trace("FirmwareUpdateManager ObtainTrustedBond");

      bool recoverableExceptionDuringTrustedBondEstablishment = false;
      int nbOfRetryAttempts = 0;
      do
      {
        HIPlatformTrustedBondMethod trustedBondMethod = dfuPlatform.TrustedBondMethod;
        string dfuPlatformMethodName = "";
        logger.Trace("TrustedBondMethod: {0}", trustedBondMethod);
        try
        {
          // Retry gate: a pass after a recoverable error waits 2 s; the first attempt plus 10
          // retries gives 11 tries, and the 12th pass throws FailedHIDisconnected.
          if (recoverableExceptionDuringTrustedBondEstablishment)
          {
            if (nbOfRetryAttempts < 10)
            {
              recoverableExceptionDuringTrustedBondEstablishment = false;
              nbOfRetryAttempts++;
              await Task.Delay(2000);
            }
            else
            {
              throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
            }
          }

          if (trustedBondMethod == HIPlatformTrustedBondMethod.CreateForDFU)
          {
            dfuPlatformMethodName = "CreateTrustedBondForDFU";
            await dfuPlatform.CreateTrustedBondForDFU();
            // In a do-while, continue jumps to the loop condition; the flag is false here, so the
            // loop ends.
            continue;
          }

          dfuPlatformMethodName = "EstablishTrustedBond";
          await dfuPlatform.EstablishTrustedBond(trustedBondInformation.Value);
        }
        catch (AuthException e)
        {
          logger.Error(e, "ObtainTrustedBond exception during dfuPlatform. {0}", dfuPlatformMethodName);
          // A shared index that is not supported cannot be retried, so it fails at once with
          // FailedTrustedBondEstablishment.
          if (e is SharedIndexNotSupportedException)
            throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedTrustedBondEstablishment);
          recoverableExceptionDuringTrustedBondEstablishment = true;
        }
        catch (BLEDeviceException e)
        {
          logger.Error(e, "ObtainTrustedBond exception during dfuPlatform. {0}", dfuPlatformMethodName);
          // Only read and write errors are retried; any other BLE error ends the update as
          // FailedHIDisconnected.
          if (e is BLEDeviceWriteException || e is BLEDeviceReadException)
          {
            recoverableExceptionDuringTrustedBondEstablishment = true;
            continue;
          }
          throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
        }
      } while (recoverableExceptionDuringTrustedBondEstablishment);

      if (dfuPlatform.State == HIPlatformConnectionState.TrustedBondEstablished)
        logger.Trace("DFU platform trusted bond established - State: {0}", dfuPlatform.State);
      else
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
    }

    private async Task DiscoverDFUPlatform()
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.DiscoverDFUPlatform start");
      logger.Trace("FirmwareUpdateManager DiscoverDFUPlatform");

      // The MTU property is fetched before the request so that a missing property fails first as
      // FailedHIDisconnected.
      DFUMtu mtuProperty = await GetProperty<DFUMtu>(dfuPlatform);
      try
      {
        if (dfuPlatform != null && dfuPlatform.Device != null)
          await dfuPlatform.Device.RequestMTU(176);
        ushort mtu = await mtuProperty.ReadMTU();
        // Subtracts 3 and clears the lowest bit so the packet size is even: 176 gives 173, then
        // 172; 23 gives 20.
        mtuSize = (ushort)(mtu - 3) & ~1;
      }
      catch (BLEDeviceException e)
      {
        logger.Trace(e, "DiscoverDFUPlatform exception during mtuProperty. ReadMTU");
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
      }

      // The notify property carries status responses and the command property carries single-byte
      // commands; both must be present, or the update fails.
      dfuPlatformNotifyProperty = await GetProperty<PlatformNotify>(dfuPlatform);
      dfuPlatformCommandProperty = await GetProperty<PlatformCommand>(dfuPlatform);
      progressHelper.UpdatePreparingPhaseProgress(1.0);
    }

    /// <summary>
    /// Sends data in packets of at most mtuSize bytes and then waits for one response covering all
    /// of them. Returns the status byte of a 6-byte DFU status notification, or -1 for any other
    /// response, which callers treat as failure.
    /// </summary>
    private async Task<int> WriteDataToProperty(IHIProperty property, byte[] data)
    {
      int nbOfBytesToWrite = data.Length;
      int nbOfBytesWritten = 0;
      // The notify property is reset before the first packet, ahead of the response awaited once
      // the last packet is written.
      dfuPlatformNotifyProperty.Reset();

      while (nbOfBytesToWrite > 0)
      {
        // Example: 500 bytes with mtuSize 172 go out as packets of 172, 172 and 156.
        byte[] packet = new byte[Math.Min(nbOfBytesToWrite, mtuSize)];
        nbOfBytesToWrite -= packet.Length;
        Array.Copy(data, nbOfBytesWritten, packet, 0, packet.Length);
        nbOfBytesWritten += packet.Length;
        // The overall count rises before the write is attempted, so a failed write still counts
        // that packet.
        totalNbOfBytesWritten += packet.Length;
        try
        {
          await property.Write(packet);
        }
        catch (BLEDeviceException e)
        {
          logger.Error(e, "WriteDataToProperty exception during Write");
          throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
        }
      }

      byte[] response = null;
      try
      {
        response = await dfuPlatformNotifyProperty.WaitForResponse();
      }
      catch (BLEDeviceException e)
      {
        logger.Error(e, "FirmwareUpdateManager WriteDataToProperty exception during platformNotifyProperty.WaitForResponse");
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
      }

      if (response != null && response.Length >= DFUNotifyResponseLength)
      {
        logger.Trace("Response: {0}", new LogArgumentDeferred(() => BitConverter.ToString(response)));
        if (response.Length == DFUNotifyResponseDFUStatusLength && response[DFUNotifyResponseTypeOffset] == DFUNotifyResponseTypeDFUStatus)
          return response[DFUNotifyResponseStatusOffset];
      }

      return -1;
    }

    /// <summary>
    /// Writes the certificate as one response-confirmed transfer; RequestNextData marks it
    /// accepted, reports step 1 of chunk count plus 1 and sets CriticalChangesMade, while any other
    /// status throws FailedCertificateError.
    /// </summary>
    private async Task WriteCertificate()
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.WriteCertificate start");
      logger.Trace("FirmwareUpdateManager WriteCertificate");

      DFUCertificateWrt dfuCertificateWriteProperty = await GetProperty<DFUCertificateWrt>(dfuPlatform);
      byte[] dfuCertificate = firmwareUpdateData.GetFirmwareCertificateRawData();
      int nbOfBytesToWrite = dfuCertificate.Length;
      int nbOfBytesWritten = 0;
      int status;

      if (simulationMode)
      {
        await Task.Delay(100);
        totalNbOfBytesWritten += nbOfBytesToWrite;
        status = DFUNotifyResponseStatusRequestNextData;
        if (_dfuDevice == null || _dfuDevice.State != BLEDeviceState.Connected)
          throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
        if (simulatedError == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedCertificateError)
          throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedCertificateError);
      }
      else
      {
        status = await WriteDataToProperty(dfuCertificateWriteProperty, dfuCertificate);
      }

      if (status == DFUNotifyResponseStatusRequestNextData)
      {
        nbOfBytesWritten += dfuCertificate.Length;
        logger.Debug("Certificate successfully written ({0} of {1} bytes)", nbOfBytesWritten, nbOfBytesToWrite);
        // Example: with 3 chunks, the accepted certificate is reported as step 1 of 4.
        progressHelper.UpdateWritingPhaseProgress(1, firmwareUpdateData.FirmwareChunks.Count + 1, totalNbOfBytesWritten, totalNbOfBytesToWrite);
        CriticalChangesMade = true;
      }
      else
      {
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedCertificateError);
      }
    }

    /// <summary>
    /// Writes chunks in order, one transfer and one response each; the first status other than
    /// RequestNextData throws FailedChunkError and leaves the remaining chunks unwritten.
    /// </summary>
    private async Task WriteChuncks()
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.WriteChuncks start");
      logger.Trace("FirmwareUpdateManager WriteChuncks");

      DFUFlashWrt dfuFlashWriteProperty = await GetProperty<DFUFlashWrt>(dfuPlatform);
      int nbOfBytesToWrite = 0;
      foreach (FirmwareChunkData chunk in firmwareUpdateData.FirmwareChunks)
        nbOfBytesToWrite += chunk.ChunkDataLength;
      int nbOfBytesWritten = 0;
      int nbOfChunksWritten = 0;

      foreach (FirmwareChunkData chunk in firmwareUpdateData.FirmwareChunks)
      {
        int status;
        if (simulationMode)
        {
          await Task.Delay(100);
          totalNbOfBytesWritten += chunk.ChunkDataLength;
          status = DFUNotifyResponseStatusRequestNextData;
          if (_dfuDevice == null || _dfuDevice.State != BLEDeviceState.Connected)
            throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
          if (simulatedError == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedChunkError)
            throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedChunkError);
        }
        else
        {
          status = await WriteDataToProperty(dfuFlashWriteProperty, chunk.Data);
        }

        if (status == DFUNotifyResponseStatusRequestNextData)
        {
          nbOfBytesWritten += chunk.ChunkDataLength;
          nbOfChunksWritten++;
          logger.Debug("Chunk successfully written at 0x{0} ({1} of {2} bytes)", chunk.DestinationAddress.ToString("X8"), nbOfBytesWritten, nbOfBytesToWrite);
          // The step count is offset by 1 for the certificate: after the third of 3 chunks this
          // reports step 4 of 4.
          progressHelper.UpdateWritingPhaseProgress(nbOfChunksWritten + 1, firmwareUpdateData.FirmwareChunks.Count + 1, totalNbOfBytesWritten, totalNbOfBytesToWrite);
        }
        else
        {
          throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedChunkError);
        }
      }
    }

    /// <summary>
    /// A missing command property turns the command into a logged no-op; this is the case after
    /// DisconnectAndCleanup or before DiscoverDFUPlatform.
    /// </summary>
    private async Task WriteCommand(byte command)
    {
      if (dfuPlatformCommandProperty != null)
        await dfuPlatformCommandProperty.Write(new byte[] { command });
      else
        logger.Trace("FirmwareUpdateManager WriteCommand command ignored (as hi is probably not in dfu mode anymore)");
    }

    /// <summary>
    /// Only a 6-byte DFU status notification wakes the waiter; AllChecksPassed also marks success,
    /// and any other status wakes it with the flag still false.
    /// </summary>
    private void PlatformNotifyPropertyOnPropertyChangedUpdateCompleted(IHIProperty property)
    {
      byte[] response = property.Data;
      if (response != null && response.Length >= DFUNotifyResponseLength)
      {
        logger.Trace("Response: {0}", new LogArgumentDeferred(() => BitConverter.ToString(response)));
        if (response.Length == DFUNotifyResponseDFUStatusLength && response[DFUNotifyResponseTypeOffset] == DFUNotifyResponseTypeDFUStatus)
        {
          if (response[DFUNotifyResponseStatusOffset] == DFUNotifyResponseStatusAllChecksPassed)
            updateCompletedSucceeded = true;
          UpdateCompletedMRE.Set();
        }
      }
    }

    /// <summary>
    /// Sends the update-complete command and waits up to 40 s for the notify handler's verdict. A 2
    /// s timer advances the completing progress and stops the wait early when the DFU device drops.
    /// </summary>
    private async Task UpdateCompleted()
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.UpdateCompleted start");
      logger.Trace("FirmwareUpdateManager UpdateCompleted");

      // The timer restarts itself after each tick; in simulation the 8th tick, about 16 s in,
      // marks success.
      Timer timer = new Timer(TimeSpan.FromSeconds(2));
      int nbOfTimerTicks = 0;
      timer.timerExpired += (sender, e) =>
      {
        nbOfTimerTicks++;
        progressHelper.UpdateCompletingPhaseProgress();
        if (simulationMode && nbOfTimerTicks >= 8)
        {
          updateCompletedSucceeded = true;
          UpdateCompletedMRE.Set();
          return;
        }
        if (_dfuDevice == null || _dfuDevice.State != BLEDeviceState.Connected)
        {
          UpdateCompletedMRE.Set();
          return;
        }
        timer.Restart();
      };
      timer.StartTimer();

      // The handler is attached and the flag and event reset before the command is written, so a
      // response to the command is not missed.
      dfuPlatformNotifyProperty.OnPropertyChanged += PlatformNotifyPropertyOnPropertyChangedUpdateCompleted;
      updateCompletedSucceeded = false;
      UpdateCompletedMRE.Reset();

      if (simulationMode)
      {
        if (simulatedError == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedUpdateCompleteError)
        {
          // Every early exit unsubscribes the handler and stops the timer, as the normal path does
          // after the wait.
          dfuPlatformNotifyProperty.OnPropertyChanged -= PlatformNotifyPropertyOnPropertyChangedUpdateCompleted;
          timer.StopTimer();
          timer = null;
          throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedUpdateCompleteError);
        }
      }
      else
      {
        try
        {
          await WriteCommand(DFUCommandUpdateComplete);
        }
        catch (BLEDeviceException e)
        {
          logger.Error(e, "UpdateCompleted exception during WriteCommand(UpdateComplete)");
          dfuPlatformNotifyProperty.OnPropertyChanged -= PlatformNotifyPropertyOnPropertyChangedUpdateCompleted;
          timer.StopTimer();
          timer = null;
          throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
        }
      }

      // The wait runs on a pool thread and gives up after 40 s.
      await Task.Run(() => UpdateCompletedMRE.WaitOne(40 * 1000));
      dfuPlatformNotifyProperty.OnPropertyChanged -= PlatformNotifyPropertyOnPropertyChangedUpdateCompleted;
      timer.StopTimer();
      timer = null;

      if (!updateCompletedSucceeded)
      {
        // A missing or disconnected DFU device turns a failed completion into
        // FailedHIDisconnected; otherwise it is FailedUpdateCompleteError.
        if (_dfuDevice == null || _dfuDevice.State != BLEDeviceState.Connected)
          throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedUpdateCompleteError);
      }
    }

    /// <summary>
    /// Sends the restart command; BLE errors are ignored and the outcome is judged later by whether
    /// the instrument reconnects. The failure path passes false so progress is not reset.
    /// </summary>
    private async Task RebootHearingInstrument(bool updateProgress = true)
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.RebootHearingInstrument start");
      logger.Trace("FirmwareUpdateManager RebootHearingInstrument");
      if (updateProgress)
        progressHelper.UpdateRebootingPhaseProgress(0.0);
      try
      {
        await WriteCommand(DFUCommandRestart);
      }
      catch (BLEDeviceException e)
      {
        logger.Error(e, "RebootHearingInstrument exception ignored during WriteCommand(Restart)");
      }
    }

    /// <summary>
    /// Sends the abort command to clear the instrument's pending DFU state; BLE errors are only
    /// logged.
    /// </summary>
    private async Task ResetDfuStateInHearingInstrument()
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.ResetDfuStateInHearingInstrument start");
      logger.Trace("FirmwareUpdateManager ResetDfuStateInHearingInstrument");
      try
      {
        await WriteCommand(DFUCommandUpdateAbort);
      }
      catch (BLEDeviceException e)
      {
        logger.Error(e, "ResetDfuStateInHearingInstrument exception ignored during WriteCommand(DFUCommandUpdateAbort)");
      }
    }

    /// <summary>
    /// Runs the full connect sequence, aborts the pending DFU state and disconnects while keeping
    /// firmwareUpdateData. It then clears needsRebootInDFUMode and scans again, so _dfuDevice holds
    /// a fresh scan result for the connect steps that follow.
    /// </summary>
    private async Task ResetHearingInstrumentDFUMode()
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.ResetHearingInstrumentDFUMode start");
      logger.Trace("FirmwareUpdateManager ResetHearingInstrumentDFUMode");
      await ConnectDFUDevice();
      await CreateAndConnectDFUPlatform();
      await ObtainTrustedBond();
      await DiscoverDFUPlatform();
      await ResetDfuStateInHearingInstrument();
      DisconnectAndCleanup(false);
      needsRebootInDFUMode = false;
      await FindDFUDevice(false);
    }

    /// <summary>
    /// Disconnects the DFU platform through the platform manager, if there is one, and clears the
    /// DFU fields; firmwareUpdateData is kept only when false is passed.
    /// </summary>
    private void DisconnectAndCleanup(bool cleanupFirmwareUpdateData = true)
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.DisconnectAndCleanup start");
      logger.Trace("FirmwareUpdateManager DisconnectAndCleanup");
      if (dfuPlatform != null)
        _platformDeviceManager.Disconnect(dfuPlatform);
      if (cleanupFirmwareUpdateData)
        firmwareUpdateData = null;
      dfuPlatform = null;
      _dfuDevice = null;
      dfuPlatformNotifyProperty = null;
      dfuPlatformCommandProperty = null;
    }

    /// <summary>
    /// Used after a successful update: Normal clears the DFU flag, updates rebooting progress and
    /// wakes the waiter, and ConnectingProgress changes only update progress.
    /// </summary>
    private void HearingInstrumentOnPropertyChangedWaitForHIConnected(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == PropertyUtility.GetPropertyName(() => hearingInstrument.State))
      {
        if (hearingInstrument.State == HearingInstrumentState.Normal)
        {
          IsInDFUMode = false;
          progressHelper.UpdateRebootingPhaseProgress(hearingInstrument.ConnectingProgress);
          WaitForHIConnectedMRE.Set();
        }
      }
      else if (e.PropertyName == PropertyUtility.GetPropertyName(() => hearingInstrument.ConnectingProgress))
      {
        progressHelper.UpdateRebootingPhaseProgress(hearingInstrument.ConnectingProgress);
      }
    }

    /// <summary>
    /// Used on the failure path: it only wakes the waiter on Normal, leaving the DFU flag to the
    /// caller.
    /// </summary>
    private void HearingInstrumentOnPropertyChangedWaitForHIConnectedException(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == PropertyUtility.GetPropertyName(() => hearingInstrument.State))
      {
        if (hearingInstrument.State == HearingInstrumentState.Normal)
        {
          // the instrument is back in state connected
          WaitForHIConnectedMRE.Set();
        }
      }
    }

    /// <summary>
    /// Forces a fresh normal connection: it refreshes the device cache, disconnects, waits out the
    /// delay, turns auto-reconnect on and tries to connect with 5 s timeouts and a 6 s grace period
    /// after each miss. It returns without throwing when no device is bound or every try fails.
    /// </summary>
    private async Task ReconnectWithDelay(TimeSpan delay)
    {
      logger.Trace("FirmwareUpdateManager ReconnectWithDelay");
      IHIPlatformBinding hiPlatformBinding = _connectionManager.GetHIPlatformBindingForHI(hearingInstrument);
      IBLEDevice device = hiPlatformBinding?.HIPlatform?.Device;
      if (device != null)
      {
        await device.RefreshDeviceCache();
        await device.Disconnect();
        await Task.Delay(delay);
        device.ReconnectOnDisconnect = true;
        do
        {
          // Decremented before each try with the loop kept while the count is 0 or more: starting
          // at 5 this gives six tries.
          _maxConnectTryAfterInstallation--;
          logger.Trace("FirmwareUpdateManager ReconnectWithDelay => Trying to connect ");
          await device.Connect(5000, _mobileDeviceCapabilities.RequiredConnectionMethod == ConnectionMethod.Android);
          if (device.State != BLEDeviceState.Connected)
          {
            logger.Trace("ReconnectWithDelay => Device state : " + device.State.ToString() + " waiting for connected state");
            await Task.Delay(6000);
            if (device.State == BLEDeviceState.Connected)
              return;
            logger.Trace("ReconnectWithDelay => Device state is " + device.State.ToString() + " not connected after waiting 6 seconds, Trying again.");
          }
          else
          {
            logger.Trace("ReconnectWithDelay => Device state : " + device.State.ToString() + " returning from ReconnectWithDelay");
            return;
          }
        } while (_maxConnectTryAfterInstallation >= 0);
        logger.Warn("FirmwareUpdateManager app is still not able to connect after trying 5 times");
      }
    }

    /// <summary>
    /// After reconnecting, a state other than Normal is waited on for up to 30 s, plus 30 s more if
    /// still Connecting. It then fails with FailedRebootError when still in DFU mode, or
    /// FailedHIDisconnected otherwise.
    /// </summary>
    private async Task WaitForHIConnected()
    {
      _tracer.Log("RFU/DFU", "FirmwareUpdateManager.WaitForHIConnected start");
      logger.Trace("FirmwareUpdateManager WaitForHIConnected");
      _maxConnectTryAfterInstallation = 5;
      await ReconnectWithDelay(TimeSpan.FromSeconds(10));

      if (hearingInstrument.State != HearingInstrumentState.Normal)
      {
        hearingInstrument.PropertyChanged += HearingInstrumentOnPropertyChangedWaitForHIConnected;
        WaitForHIConnectedMRE.Reset();
        await Task.Run(() => WaitForHIConnectedMRE.WaitOne(30 * 1000));
        if (hearingInstrument.State == HearingInstrumentState.Connecting)
          await Task.Run(() => WaitForHIConnectedMRE.WaitOne(30 * 1000));
        hearingInstrument.PropertyChanged -= HearingInstrumentOnPropertyChangedWaitForHIConnected;

        if (hearingInstrument.State != HearingInstrumentState.Normal)
        {
          if (IsInDFUMode)
            throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedRebootError);
          throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
        }
      }
      else
      {
        // Already Normal after the reconnect, so DFU mode is cleared and recovery info is
        // rewritten without waiting.
        IsInDFUMode = false;
        progressHelper.UpdateRebootingPhaseProgress(hearingInstrument.ConnectingProgress);
      }
    }
    #endregion Private methods

    #region Public methods, instruments reboot
    /// <summary>
    /// Puts each paired instrument into DFU mode over its own connection and keeps each side's
    /// device, platform and properties. It then restarts both back to back, cleans up, waits for
    /// the system to reconnect and checks that every instrument is Normal.
    /// </summary>
    public async Task RebootHearingInstrumentsSimultaneouslyAsync()
    {
      logger.Trace("RebootBothHiSimultaneously");

      if (!_hearingModel.RunningInDevice || _hearingModel.DemoMode)
        throw new InvalidOperationException("This operation can only be activated when running in live mode on device");

      if (_hearingSystemLive.Configuration != HearingSystemConfiguration.Binaural)
        throw new InvalidOperationException("Only binaural HearingSystemConfiguration is valid for this operation.");

      // Requires a completed ApplyFirmwareUpdateAsync in this manager's lifetime, along with live
      // binaural mode and no instrument charging.
      if (!_didCompleteApplyFirmwareUpdateAsync)
        throw new InvalidOperationException("This operation can only be activated after running ApplyFirmwareUpdateAsync has completed.");

      if (_hearingSystemLive.IsAnyHIsCharging())
        throw new InvalidOperationException("This operation can not be performed while any hearing instrument is charging.");

      IBLEDevice leftDfuDevice = null;
      IBLEDevice rightDfuDevice = null;
      IHIPlatform leftDfuPlatform = null;
      IHIPlatform rightDfuPlatform = null;
      PlatformNotify leftDfuPlatformNotifyProperty = null;
      PlatformCommand leftDfuPlatformCommandProperty = null;
      PlatformNotify rightDfuPlatformNotifyProperty = null;
      PlatformCommand rightDfuPlatformCommandProperty = null;

      var hearingInstruments = _hearingModel.CurrentHearingSystem.GetPairedHearingInstruments();
      try
      {
        foreach (var hi in hearingInstruments)
        {
          var side = hi.Side.ToString();
          logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} | Get device", side);
          // The shared field is set because StartDFUMode, FindDFUDevice and the recovery info
          // writer all read hearingInstrument.
          hearingInstrument = hi;
          IHIPlatformBinding hiPlatformBinding = _connectionManager.GetHIPlatformBindingForHI(hi);
          var device = hiPlatformBinding?.HIPlatform?.Device;
          if (device.State != BLEDeviceState.Connected)
          {
            logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} | Trying to connect to device", side);
            // An instrument whose normal connection is down is given one 15 s connect attempt; if
            // it is still not connected, this fails with FailedPostInstallationReboot.
            await device.Connect(15000, _mobileDeviceCapabilities.RequiredConnectionMethod == ConnectionMethod.Android);
          }
          logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} | state is {1}", side, device.State.ToString());
          ThrowIfNotConnected(device);

          logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} | {1}", side, "StartDFUMode");
          await StartDFUMode(hiPlatformBinding.HIPlatform);
          logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} | {1}", side, "FindDFUDevice");
          // The bond is taken per instrument from the connection manager, with no recovery
          // fallback, before DFU mode is recorded with it in the recovery info.
          trustedBondInformation = _connectionManager.GetTrustedBondInformation(new Guid(hi.UUID));
          await FindDFUDevice(true);
          logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} | {1}", side, "ConnectDFUDevice");
          await ConnectDFUDevice();
          logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} | {1}", side, "CreateAndConnectDFUPlatform");
          await CreateAndConnectDFUPlatform();
          logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} | {1}", side, "ObtainTrustedBond");
          await ObtainTrustedBond();
          logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} | {1}", side, "DiscoverDFUPlatform");
          await DiscoverDFUPlatform();

          // Any side other than Left is stored in the right-hand slots.
          if (hi.Side == HearingInstrumentSide.Left)
          {
            leftDfuDevice = _dfuDevice;
            leftDfuPlatform = dfuPlatform;
            leftDfuPlatformNotifyProperty = dfuPlatformNotifyProperty;
            leftDfuPlatformCommandProperty = dfuPlatformCommandProperty;
          }
          else
          {
            rightDfuDevice = _dfuDevice;
            rightDfuPlatform = dfuPlatform;
            rightDfuPlatformNotifyProperty = dfuPlatformNotifyProperty;
            rightDfuPlatformCommandProperty = dfuPlatformCommandProperty;
          }
        }

        logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} state is {1}", "left", leftDfuDevice.State.ToString());
        logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} state is {1}", "right", rightDfuDevice.State.ToString());

        logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: ThrowIfNotConnected.");
        // Both DFU connections are checked again after the loop, since the first side's connection
        // may have dropped while the second side was set up.
        ThrowIfNotConnected(leftDfuDevice);
        ThrowIfNotConnected(rightDfuDevice);

        // Each side's objects are swapped into the shared fields because WriteCommand reads
        // dfuPlatformCommandProperty.
        bool isFirstSide = true;
        foreach (var hi in hearingInstruments)
        {
          var side = hi.Side.ToString();
          if (hi.Side == HearingInstrumentSide.Left)
            SetDfuMembers(leftDfuDevice, leftDfuPlatform, leftDfuPlatformNotifyProperty, leftDfuPlatformCommandProperty);
          else
            SetDfuMembers(rightDfuDevice, rightDfuPlatform, rightDfuPlatformNotifyProperty, rightDfuPlatformCommandProperty);
          logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} | {1}", side, "RebootHearingInstrument");
          if (isFirstSide)
          {
            isFirstSide = false;
            // The first restart runs synchronously up to the command write, so it has read its
            // side's command property before the fields are swapped for the second side.
            RebootHearingInstrument(true); // do not await, then reboot on the second side may take place very little bit quicker
          }
          else
            await RebootHearingInstrument(true);
        }

        // DisconnectAndCleanup works on the shared fields, so each side's objects are swapped in
        // before it runs.
        foreach (var hi in hearingInstruments)
        {
          var side = hi.Side.ToString();
          if (hi.Side == HearingInstrumentSide.Left)
            SetDfuMembers(leftDfuDevice, leftDfuPlatform, leftDfuPlatformNotifyProperty, leftDfuPlatformCommandProperty);
          else
            SetDfuMembers(rightDfuDevice, rightDfuPlatform, rightDfuPlatformNotifyProperty, rightDfuPlatformCommandProperty);
          logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} | {1}", side, "DisconnectAndCleanup");
          DisconnectAndCleanup();
        }

        // Polls once per second, up to 15 checks, about 15 s in all, and stops early once the
        // system is fully connected.
        for (int elapsed = 0, step = 1000, timeout = 15000; elapsed < timeout; elapsed += step)
        {
          if (_hearingModel.CurrentHearingSystem.HearingSystemFullyConnected())
          {
            logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: HearingSystemFullyConnected !");
            break;
          }
          logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: Waiting for HearingSystemFullyConnected.");
          await Task.Delay(step);
        }

        logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: ThrowIfNotConnected.");
        // Any instrument not in Normal state after the wait fails with
        // FailedPostInstallationReboot.
        foreach (var hi in hearingInstruments)
          ThrowIfNotConnected(hi);

        logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: Done.");
        // The backing field is cleared directly, so no recovery info is written before the stored
        // info is erased.
        isInDFUMode = false;
        ResetFirmwareUpdateRecoveryInfo();
      }
      catch (Exception e)
      {
        // disconnect & cleanup devices
        foreach (var hi in hearingInstruments)
        {
          // Sides never reached still have null slots, so their cleanup only clears fields and
          // disconnects nothing.
          var side = hi.Side.ToString();
          if (hi.Side == HearingInstrumentSide.Left)
            SetDfuMembers(leftDfuDevice, leftDfuPlatform, leftDfuPlatformNotifyProperty, leftDfuPlatformCommandProperty);
          else
            SetDfuMembers(rightDfuDevice, rightDfuPlatform, rightDfuPlatformNotifyProperty, rightDfuPlatformCommandProperty);
          logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0} | {1}", side, "DisconnectAndCleanup");
          DisconnectAndCleanup();
        }

        // rethrow to caller doing the HearingSystem reconstruction
        throw e;
      }
    }

    /// <summary>
    /// DFU-side check: the BLE device must be Connected.
    /// </summary>
    private void ThrowIfNotConnected(IBLEDevice device)
    {
      if (device.State != BLEDeviceState.Connected)
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedPostInstallationReboot);
    }
    /// <summary>
    /// Post-reboot check: the instrument must be back in Normal state; both overloads fail with
    /// FailedPostInstallationReboot.
    /// </summary>
    private void ThrowIfNotConnected(IHearingInstrument device)
    {
      if (device.State != HearingInstrumentState.Normal)
        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedPostInstallationReboot);
    }
    /// <summary>
    /// Points the shared DFU fields at one side's objects so the per-instrument steps act on that
    /// side.
    /// </summary>
    private void SetDfuMembers(IBLEDevice sideDfuDevice, IHIPlatform sideDfuPlatform, PlatformNotify sideDfuPlatformNotifyProperty, PlatformCommand sideDfuPlatformCommandProperty)
    {
      _dfuDevice = sideDfuDevice;
      dfuPlatform = sideDfuPlatform;
      dfuPlatformNotifyProperty = sideDfuPlatformNotifyProperty;
      dfuPlatformCommandProperty = sideDfuPlatformCommandProperty;
    }
    #endregion Public methods, instruments reboot
  }
}
