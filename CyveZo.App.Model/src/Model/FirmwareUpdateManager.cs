/*
 * Drives a firmware update of one hearing instrument over BLE and keeps stored recovery info so
 * that an interrupted update can be resumed. ApplyFirmwareUpdateAsync runs fixed steps: validate,
 * store recovery info, switch to DFU mode and find the device by scanning, connect and bond, write
 * the certificate and then the chunks, confirm completion, restart, and wait for normal mode. The
 * steps hand their results on through shared DFU fields, so one run at a time is allowed. Flag
 * changes rewrite the stored info, which the constructor reads to start in AwaitingRecovery.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Common;
using BLE;
using BLE.HI;
using BLE.HI.DFU;
using CyveZo.App.Tracing;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using BLE.HI.GN;

namespace Model
{
    /// <summary>
    ///     Takes care of getting a hearing instrument into DFU mode, ready to accept a firmware update.
    ///     This is not a greatly designed state machine (for simplicity during connecting to HI),
    ///     but the states defined in FirmwareUpdateManagerState and returned by method GetFirmwareUpdateRecoveryInfo
    ///     and property FirmwareUpdateManagerState can be used by the application layer in order to give the end-user
    ///     valuable guidance and possibilities for recovery in case something goes wrong during the update process.
    /// </summary>
    /// <remarks>
    ///     FirmwareUpdateData and FirmwareUpdateRecoveryInfo objects can be serialized and stored in the client application,
    ///     so that they can be used during recovery - even if the application is terminated (force-closed) and restarted.
    /// </remarks>
    public class FirmwareUpdateManager : IFirmwareUpdateManager
    {
        /// <summary>
        /// Command codes go out as a single-byte write on the DFU platform command property through
        /// WriteCommand.
        /// </summary>
        private const Byte DFUCommandUpdateAbort = 1;
        private const Byte DFUCommandUpdateComplete = 2;
        private const Byte DFUCommandRestart = 3;
        private const Byte DFUCommandStatus = 4;
        /** @brief Battery level query command*/
        private const Byte DFUCommandBatteryLevel = 5;
        /** @brief Firmware version query command*/
        private const Byte DFUCommandFirmwareVersion = 6;

        /// <summary>
        /// Notification layout: frames shorter than DFUNotifyResponseLength are ignored, and a
        /// status frame is exactly DFUNotifyResponseDFUStatusLength bytes with its type at
        /// DFUNotifyResponseTypeOffset and its status at DFUNotifyResponseStatusOffset. Example: a
        /// 6-byte frame with 32 at index 2 and 1 at index 4 is a DFU status reporting
        /// RequestNextData.
        /// </summary>
        private const Byte DFUNotifyResponseLength = 4;
        private const Byte DFUNotifyResponseDFUStatusLength = 6;
        private const Byte DFUNotifyResponseTypeOffset = 2;
        private const Byte DFUNotifyResponseStatusOffset = 4;
        private const Byte DFUNotifyResponseTypeWaiting = 1;
        /** @brief Battery level query result*/
        private const Byte DFUNotifyResponseTypeBatteryLevel = 3;
        /** @brief Firmware version query result*/
        private const Byte DFUNotifyResponseTypeFirmwareVersion = 4;
        private const Byte DFUNotifyResponseTypeDFUStatus = 32;
        /// <summary>
        /// Status values are read from byte 4 of a DFU status frame. RequestNextData is the only
        /// answer that accepts a certificate or chunk write, and AllChecksPassed is the only one
        /// that lets UpdateCompleted succeed; every other value ends in a failure status.
        /// </summary>
        private const Byte DFUNotifyResponseStatusOK = 0;
        private const Byte DFUNotifyResponseStatusRequestNextData = 1;
        private const Byte DFUNotifyResponseStatusForcedDFU = 2;
        private const Byte DFUNotifyResponseStatusInvalid4KCert = 3;
        private const Byte DFUNotifyResponseStatusInvalidRadioCert = 4;
        private const Byte DFUNotifyResponseStatusInvalidDSPCert = 5;
        private const Byte DFUNotifyResponseStatusInvalidOSCert = 6;
        private const Byte DFUNotifyResponseStatusInvalidAlgoCert = 7;
        private const Byte DFUNotifyResponseStatusInvalidLewisCert = 8;
        private const Byte DFUNotifyResponseStatusCertMismatch = 9;
        private const byte DFUNotifyResponseStatusRadioCertMismatch = 10;
        private const Byte DFUNotifyResponseStatusRadioVersionMismatch = 11;
        private const Byte DFUNotifyResponseStatusIllegalVersion = 12;
        private const Byte DFUNotifyResponseStatusIllegalAddress = 13;
        private const Byte DFUNotifyResponseStatusAllChecksPassed = 14;
        private const Byte DFUNotifyResponseStatusInvalidGATTCRC = 15;


        private static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<FirmwareUpdateManager>();

        /// <summary>
        /// Collaborators come from the constructor. The live hearing system is taken once at
        /// construction and is used for every instrument lookup.
        /// </summary>
        private IHearingModel _hearingModel;
        private IHearingSystem _hearingSystemLive;
        private IBLEManager _bleManager;
        private IHIPlatformDeviceManager _platformDeviceManager;
        private IConnectionManager _connectionManager;
        private readonly Model.MobileDevice.IMobileDeviceCapabilities _mobileDeviceCapabilities;

        /// <summary>
        /// Target of the current operation. GetHIModeAsync, ApplyFirmwareUpdateAsync and each pass
        /// of the simultaneous reboot loop set it; the scan callback, the property-changed handlers
        /// and the recovery-info writer read it.
        /// </summary>
        private IHearingInstrument hearingInstrument;
        /// <summary>
        /// Bond data used by ObtainTrustedBond and stored in the recovery info.
        /// FirmwareUpdateRecoveryInfoSet calls .Value on it, so it must have a value before
        /// IsInDFUMode or CriticalChangesMade change through their setters.
        /// </summary>
        private TrustedBondInformation? trustedBondInformation;
        private FirmwareUpdateData firmwareUpdateData;
        /// <summary>
        /// Byte totals for the progress helper. The target is computed once per run by
        /// InitTotalNbOfBytesToWrite; the written count grows packet by packet in
        /// WriteDataToProperty, or by whole blocks in simulation.
        /// </summary>
        private Int32 totalNbOfBytesToWrite;
        private Int32 totalNbOfBytesWritten;
        private IProgress<FirmwareUpdateProgress> progressObserver;

        /// <summary>
        /// State of the current DFU connection, shared so that each step picks up what the previous
        /// step produced. FindDFUDevice fills dfuDevice, CreateAndConnectDFUPlatform fills
        /// dfuPlatform, and DiscoverDFUPlatform fills the MTU size and both properties.
        /// DisconnectAndCleanup clears them, and SetDfuMembers swaps in one side's set during the
        /// simultaneous reboot.
        /// </summary>
        private IBLEDevice dfuDevice;
        private IHIPlatform dfuPlatform;
        private Int32 mtuSize;
        private PlatformNotify dfuPlatformNotifyProperty;
        private PlatformCommand dfuPlatformCommandProperty;
        /// <summary>
        /// Taken from the stored recovery info in the constructor. When a recovery finds the
        /// instrument already in DFU mode, ApplyFirmwareUpdateAsync first restarts it in DFU mode
        /// and clears this flag.
        /// </summary>
        private Boolean needsRebootInDFUMode;
        /// <summary>
        /// When true, the certificate, chunk and completion steps skip real transfers and use short
        /// delays instead. simulatedError selects which failure status gets injected.
        /// </summary>
        private Boolean simulationMode;

        private readonly ITracer _tracer;
        /// <summary>
        /// Set only after a whole update succeeds. RebootHearingInstrumentsSimultaneouslyAsync
        /// refuses to run until it is true.
        /// </summary>
        private Boolean _didCompleteApplyFirmwareUpdateAsync = false;
        private readonly FirmwareUpdateProgressHelper progressHelper = new FirmwareUpdateProgressHelper();

        /// <summary>
        /// Backing fields for the public state, the DFU flag and the critical-changes flag. The
        /// properties route changes through setters that raise events or rewrite recovery info; a
        /// few places assign these fields directly to skip those side effects.
        /// </summary>
        private FirmwareUpdateManagerState firmwareUpdateManagerState = FirmwareUpdateManagerState.Idle;
        private Boolean isInDFUMode = false;
        private Boolean criticalChangesMade = false;
        private FirmwareUpdateManagerFirmwareUpdateIdleStatus simulatedError = FirmwareUpdateManagerFirmwareUpdateIdleStatus.Ok;
        private FirmwareUpdateManagerFirmwareUpdateIdleStatus firmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.Ok;

        /// <summary>
        /// Wait handles are created lazily by the properties below and reused across calls. Each
        /// wait first Resets its handle, and a scan callback or property callback releases it with
        /// Set.
        /// </summary>
        private ManualResetEvent findDFUDeviceMRE;
        private ManualResetEvent updateCompletedMRE;
        private ManualResetEvent waitForHINotConnectingMRE;
        private ManualResetEvent waitForHIConnectedMRE;
        /// <summary>
        /// The notify handler writes this only when the status is AllChecksPassed. UpdateCompleted
        /// clears it before waiting and reads it afterwards.
        /// </summary>
        private Boolean updateCompletedSucceeded;

        public FirmwareUpdateManager(IHearingModel hearingModel, IBLEManager bleManager, IHIPlatformDeviceManager platformDeviceManager, IConnectionManager connectionManager, Model.MobileDevice.IMobileDeviceCapabilities mobileDeviceCapabilities)
        {
            // The tracer is fetched synchronously by blocking on the singleton task.
            _tracer = Singleton.Get<ITracer>().Result;
            logger.Debug("FirmwareUpdateManager Constructor");
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _hearingSystemLive = _hearingModel.LiveHearingSystem;
            _bleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
            _platformDeviceManager = platformDeviceManager ?? throw new ArgumentNullException(nameof(platformDeviceManager));
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            _mobileDeviceCapabilities = mobileDeviceCapabilities ?? throw new ArgumentNullException(nameof(mobileDeviceCapabilities));

            // Every progress change from the helper is forwarded both to the event and to the
            // observer of the current run. progressObserver is replaced on each call to
            // ApplyFirmwareUpdateAsync.
            progressHelper.OnProgressChanged += progress =>
            {
                FirmwareUpdateProgressChanged?.Invoke(progress);
                progressObserver?.Report(progress);
            };

            // Stored recovery info outlives the instance, so its presence here means an earlier
            // update did not finish. The manager then starts in AwaitingRecovery instead of Idle.
            var firmwareUpdateRecoveryInfo = FirmwareUpdateRecoveryInfo.Get();
            if (!firmwareUpdateRecoveryInfo.HasValue)
            {
                // The field already starts as Idle, so this assignment raises no event.
                FirmwareUpdateManagerState = FirmwareUpdateManagerState.Idle;
                return;
            }

            // Remembers whether the interrupted update had reached DFU mode, so that
            // ApplyFirmwareUpdateAsync knows to restart the instrument in DFU mode during
            // recovery.
            needsRebootInDFUMode = firmwareUpdateRecoveryInfo.Value.IsInDFUMode;
            // No handler can be attached yet inside the constructor, so the recovery event is
            // raised later by the event's add accessor instead.
            FirmwareUpdateManagerState = FirmwareUpdateManagerState.AwaitingRecovery;
        }

        #region Events
        public event FirmwareUpdateManagerStateChanged FirmwareUpdateManagerStateChanged;
        private event FirmwareUpdateRecoveryRequired firmwareUpdateRecoveryRequired;

        public event FirmwareUpdateRecoveryRequired FirmwareUpdateRecoveryRequired
        {
            // A handler added while the manager is already awaiting recovery is fired at once with
            // the stored info. The whole multicast delegate is invoked, so handlers added earlier
            // are called again as well.
            add
            {
                firmwareUpdateRecoveryRequired += value;
                if (FirmwareUpdateManagerState == FirmwareUpdateManagerState.AwaitingRecovery)
                {
                    firmwareUpdateRecoveryRequired(GetFirmwareUpdateRecoveryInfo().Value);
                }
            }
            remove => firmwareUpdateRecoveryRequired -= value;
        }

        public event FirmwareUpdateProgressChanged FirmwareUpdateProgressChanged;

        #endregion Events

        #region Public properties

        /// <summary>
        ///     Gets the current state of the firmware update manager.
        ///     Can be consulted if a FirmwareUpdateException is thrown and client code wants to know the state of the firmware update process.
        /// </summary>
        public FirmwareUpdateManagerState FirmwareUpdateManagerState
        {
            get => firmwareUpdateManagerState;

            // Only a real change is applied. It raises the state-changed event and, when entering
            // AwaitingRecovery with recovery handlers attached, also raises the recovery event
            // with the stored info.
            internal set
            {
                logger.Trace("FirmwareUpdateManager SetFirmwareUpdateManagerState: {0}", value);
                if (value != firmwareUpdateManagerState)
                {
                    firmwareUpdateManagerState = value;
                    if (FirmwareUpdateManagerStateChanged != null)
                    {
                        FirmwareUpdateManagerStateChanged(FirmwareUpdateManagerState);
                    }

                    if (firmwareUpdateRecoveryRequired != null && firmwareUpdateManagerState == Model.FirmwareUpdateManagerState.AwaitingRecovery)
                    {
                        firmwareUpdateRecoveryRequired(GetFirmwareUpdateRecoveryInfo().Value);
                    }
                }
            }
        }

        public Boolean IsInDFUMode
        {
            get => isInDFUMode;
            // Each change rewrites the stored recovery info, so an app restart knows whether the
            // instrument was left in DFU mode.
            private set
            {
                if (value != isInDFUMode)
                {
                    isInDFUMode = value;
                    UpdateFirmwareUpdateRecoveryInfo();
                }
            }
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        ///     Gets a value indicating whether this instance has any critical changes been made.
        ///     Critical changes are defined as changes that could potentially permanently disable the hearing instrument,
        ///     if it fails to boot into the normal operational state (typically after power-cycling it).
        ///
        ///     In SF3, a critical change is made when writing the firmware certificate.
        ///
        ///     If critical changes has not been made, the update process can be treated as any other BLE communication
        ///     task, by simply cancelling the task, thus leaving the hearing instrument in the state it had before initiating
        ///     the firmware update process.
        ///
        ///     This property works in conjunction with `DidCompleteApplyFirmwareUpdateAsync`, which is set in case of a
        ///     successful firmware update.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has critical changes been made; otherwise, <c>false</c>.
        /// </value>
        public Boolean CriticalChangesMade
        {
            get => criticalChangesMade;
            // Each change rewrites the stored recovery info. The flag becomes true right after the
            // certificate is accepted.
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
        ///     Gets the firmware update progress.
        ///     Can be consulted if a FirmwareUpdateException is thrown and client code wants to know the progress of the firmware update process.
        /// </summary>
        public FirmwareUpdateProgress FirmwareUpdateProgress => progressHelper.FirmwareUpdateProgress;

        /// <summary>
        /// Result of the last run: NotIdle while an update runs, Ok after success, or the failure
        /// status chosen in ApplyFirmwareUpdateHandleException.
        /// </summary>
        public FirmwareUpdateManagerFirmwareUpdateIdleStatus FirmwareUpdateIdleStatus
        { get => firmwareUpdateIdleStatus; set => firmwareUpdateIdleStatus = value; }

        /// <summary>
        /// FoundScannedDevice releases this when an advertisement matches the target instrument.
        /// </summary>
        private ManualResetEvent FindDFUDeviceMRE
        {
            get
            {
                if (findDFUDeviceMRE == null)
                {
                    findDFUDeviceMRE = new ManualResetEvent(false);
                }
                return findDFUDeviceMRE;
            }
        }

        /// <summary>
        /// Released by the notify handler on any DFU status frame, or by the UpdateCompleted timer
        /// when the DFU device drops or the simulation finishes.
        /// </summary>
        private ManualResetEvent UpdateCompletedMRE
        {
            get
            {
                if (updateCompletedMRE == null)
                {
                    updateCompletedMRE = new ManualResetEvent(false);
                }
                return updateCompletedMRE;
            }
        }

        /// <summary>
        /// Released when the instrument leaves the Connecting state; GetHIModeAsync waits on it.
        /// </summary>
        private ManualResetEvent WaitForHINotConnectingMRE
        {
            get
            {
                if (waitForHINotConnectingMRE == null)
                {
                    waitForHINotConnectingMRE = new ManualResetEvent(false);
                }
                return waitForHINotConnectingMRE;
            }
        }

        /// <summary>
        /// Released when the instrument reaches Connected. WaitForHIConnected and the recovery wait
        /// in ApplyFirmwareUpdateHandleException both use it.
        /// </summary>
        private ManualResetEvent WaitForHIConnectedMRE
        {
            get
            {
                if (waitForHIConnectedMRE == null)
                {
                    waitForHIConnectedMRE = new ManualResetEvent(false);
                }
                return waitForHIConnectedMRE;
            }
        }

        /// <summary>
        ///     Gets information required to proceed with recovery from a firmware update failure.
        ///     Should only be used in conjunction with FirmwareUpdateManagerState == AwaitingRecovery.
        /// </summary>
        /// <returns>FirmwareUpdateRecoveryInfo? (null if recovery info could not be obtained)</returns>
        public FirmwareUpdateRecoveryInfo? GetFirmwareUpdateRecoveryInfo()
        {
            // Outside AwaitingRecovery the stored info is hidden. Callers during a normal update
            // therefore get null, even though info is stored while that update runs.
            if (FirmwareUpdateManagerState != FirmwareUpdateManagerState.AwaitingRecovery)
            {
                return null;
            }

            return FirmwareUpdateRecoveryInfo.Get();
        }

        /// <summary>
        ///     True when an update of this instrument was interrupted and its recovery info is kept:
        ///     finishing that update does not wait for the instrument's RFU flag.
        /// </summary>
        public static bool CanApplyRfuRegardlessOfRfuFlag(IHearingInstrument hearingInstrument)
        {
            // Reads the stored info directly rather than through GetFirmwareUpdateRecoveryInfo, so
            // the answer does not depend on any instance's state. A null instrument or a null Info
            // yields false.
            var recoveryInfo = FirmwareUpdateRecoveryInfo.Get();
            return recoveryInfo.HasValue && hearingInstrument?.Info != null &&
                   HearingInstrumentInfo.CompareHIIDs(recoveryInfo.Value.HIID, hearingInstrument.Info.HIID);
        }

        /// <summary>
        /// Handler for GetHIModeAsync. Any State change to a value other than Connecting releases
        /// the wait; changes to other properties are ignored.
        /// </summary>
        private void HearingInstrumentOnPropertyChangedWaitForHINotConnecting(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyUtility.GetPropertyName<HearingInstrumentState>(() => hearingInstrument.State))
            {
                if (hearingInstrument.State != HearingInstrumentState.Connecting)
                {
                    WaitForHINotConnectingMRE.Set();
                }
            }
        }

        /// <summary>
        ///     Attempts to get a Hearing Instrument into the mode required to perform firmware update recovery.
        ///     Should only be used in conjunction with FirmwareUpdateManagerState == AwaitingRecovery.
        /// </summary>
        /// <returns>FirmwareUpdateManagerHIMode</returns>
        public async Task<FirmwareUpdateManagerHIMode> GetFirmwareUpdateRecoveryHIModeAsync(Boolean awaitConnectedStateInNormalMode = true)
        {
            // Only a manager awaiting recovery looks up the instrument; otherwise the call reports
            // HINotFound without scanning.
            if (FirmwareUpdateManagerState != FirmwareUpdateManagerState.AwaitingRecovery)
            {
                return FirmwareUpdateManagerHIMode.HINotFound;
            }

            var firmwareUpdateRecoveryInfo = GetFirmwareUpdateRecoveryInfo();
            if (firmwareUpdateRecoveryInfo.HasValue)
            {
                // Uses the HIID stored with the interrupted update, so recovery targets the same
                // instrument.
                return await GetHIModeAsync(firmwareUpdateRecoveryInfo.Value.HIID, awaitConnectedStateInNormalMode);
            }

            return FirmwareUpdateManagerHIMode.HINotFound;
        }

        /// <summary>
        ///     Attempts to get a Hearing Instrument registered with provided hiid into the mode required to perform firmware update.
        /// </summary>
        /// <returns>FirmwareUpdateManagerHIMode</returns>
        public async Task<FirmwareUpdateManagerHIMode> GetFirmwareUpdateHIModeAsync(Byte[] hiid, Boolean awaitConnectedStateInNormalMode = true)
        {
            return await GetHIModeAsync(hiid, awaitConnectedStateInNormalMode);
        }

        /// <summary>
        /// Decides whether the instrument is reachable in DFU mode or normal mode. A Paired
        /// instrument gets a 10-second scan for a DFU advertisement, and a found device is left in
        /// dfuDevice. If nothing is found but the state changed during the scan, the normal-mode
        /// checks below run. Connected returns normal mode at once, and so does any state when the
        /// caller does not wait for a connection.
        /// </summary>
        private async Task<FirmwareUpdateManagerHIMode> GetHIModeAsync(Byte[] hiid, Boolean awaitConnectedStateInNormalMode)
        {
            if (hiid == null)
            {
                throw new ArgumentNullException(nameof(hiid));
            }

            // The HIID must be exactly the master id size; any other length is rejected before the
            // lookup.
            if (hiid.Length != HearingInstrumentInfo.GNMasterIdSize)
            {
                throw new ArgumentException($"Length of hiid must be {HearingInstrumentInfo.GNMasterIdSize}");
            }

            hearingInstrument = _hearingSystemLive.GetHearingInstrumentWithHIID(hiid);
            // An instrument that is unknown or not in use is reported as not found rather than
            // throwing.
            if (hearingInstrument == null || !hearingInstrument.IsInUse)
            {
                return FirmwareUpdateManagerHIMode.HINotFound;
            }

            if (hearingInstrument.State == HearingInstrumentState.Paired)
            {
                dfuDevice = null;
                FindDFUDeviceMRE.Reset();
                _bleManager.StartScanning(FoundScannedDevice);
                // WaitOne blocks, so it runs on a pool thread. The wait ends at a match or after
                // 10 seconds.
                await Task.Run(() => FindDFUDeviceMRE.WaitOne(10000));
                if (dfuDevice == null)
                {
                    _bleManager.StopScanning();
                    // A scan timeout alone is not final. If the state moved away from Paired
                    // during the 10 seconds, the normal-mode checks below still run.
                    if (hearingInstrument.State == HearingInstrumentState.Paired)
                    {
                        return FirmwareUpdateManagerHIMode.HINotFound;
                    }
                }
                else
                {
                    return FirmwareUpdateManagerHIMode.HIFoundInDFUMode;
                }
            }

            if (hearingInstrument.State == HearingInstrumentState.Connected || !awaitConnectedStateInNormalMode)
            {
                return FirmwareUpdateManagerHIMode.HIFoundInNormalMode;
            }

            // The handler is attached before the wait and detached after it. The event is reset
            // before attaching and the state is checked after attaching, so a state change that
            // arrives in between, or a state already settled, still releases the wait.
            // This wait has no timeout.
            WaitForHINotConnectingMRE.Reset();
            hearingInstrument.PropertyChanged += HearingInstrumentOnPropertyChangedWaitForHINotConnecting;
            if (hearingInstrument.State != HearingInstrumentState.Connecting)
            {
                WaitForHINotConnectingMRE.Set();
            }
            await Task.Run(() => WaitForHINotConnectingMRE.WaitOne());
            hearingInstrument.PropertyChanged -= HearingInstrumentOnPropertyChangedWaitForHINotConnecting;

            // Reached after the Connecting phase ends. Any end state other than Connected counts
            // as not found.
            if (hearingInstrument.State == HearingInstrumentState.Connected)
            {
                return FirmwareUpdateManagerHIMode.HIFoundInNormalMode;
            }

            return FirmwareUpdateManagerHIMode.HINotFound;
        }

        /// <summary>
        ///     Cancels the firmware update recovery.
        ///     Should only be used in conjunction with FirmwareUpdateManagerState == AwaitingRecovery.
        /// </summary>
        public void CancelFirmwareUpdateRecovery()
        {
            logger.Trace("FirmwareUpdateManager CancelFirmwareUpdateRecovery");
            // Outside AwaitingRecovery the call does nothing. Otherwise it deletes the stored
            // info, so the next construction starts Idle.
            if (FirmwareUpdateManagerState != FirmwareUpdateManagerState.AwaitingRecovery)
            {
                return;
            }
            ResetFirmwareUpdateRecoveryInfo();
            FirmwareUpdateManagerState = FirmwareUpdateManagerState.Idle;
        }

        /// <summary>
        ///     Initiates the firmware update, or recovers from a failed firmware update, depending on the current state of FirmwareUpdateManager.
        ///     This method throws a FirmwareUpdateException if unexpected errors occur. Use integration tests as example of how to handle recovery.
        /// </summary>
        /// <exception cref="FirmwareUpdateException">Unexpected error</exception>
        public async Task ApplyFirmwareUpdateAsync(Byte[] hiid, FirmwareUpdateData firmwareUpdateData, IProgress<FirmwareUpdateProgress> progressObserver = null)
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.ApplyFirmwareUpdateAsync start");
            logger.Trace("FirmwareUpdateManager ApplyFirmwareUpdateAsync");

            // Only one update may run at a time. The progress phase is Idle both before the
            // first run and after every finished or failed run. The check is made outside the
            // try block so that the running update is left untouched.
            if (progressHelper.FirmwareUpdateProgress.Phase != FirmwareUpdateManagerFirmwareUpdatePhase.Idle)
            {
                throw new Common.InvalidStateException("Firmware update manager can only be activated when it is not already in use");
            }

            try
            {
                // Argument failures inside the try still pass through
                // ApplyFirmwareUpdateHandleException, which sets FailedWrongArgument and rethrows.
                if (hiid == null)
                {
                    throw new ArgumentNullException(nameof(hiid));
                }

                if (hiid.Length != HearingInstrumentInfo.GNMasterIdSize)
                {
                    throw new ArgumentException($"Length of hiid must be {HearingInstrumentInfo.GNMasterIdSize}");
                }

                if (firmwareUpdateData is null)
                {
                    throw new ArgumentNullException(nameof(firmwareUpdateData));
                }

                // Non-null only while awaiting recovery. This local copy keeps the old info after
                // the stored one is reset below; the bond fallback and the DFU-mode restart
                // decision use it.
                var firmwareUpdateRecoveryInfo = GetFirmwareUpdateRecoveryInfo();
                if (firmwareUpdateRecoveryInfo.HasValue)
                {
                    if (FirmwareUpdateManagerState != FirmwareUpdateManagerState.AwaitingRecovery)
                    {
                        throw new Common.InvalidStateException("Firmware update manager recovery info should only be present when awaiting recovery");
                    }

                    // A recovery may only continue on the instrument whose update was interrupted.
                    if (!HearingInstrumentInfo.CompareHIIDs(firmwareUpdateRecoveryInfo.Value.HIID, hiid))
                    {
                        throw new InvalidOperationException("Firmware update must be for the hearing instrument that is awaiting recovery");
                    }
                }

                // From here on, a failure makes the handler return the state to Idle and delete
                // the recovery info.
                FirmwareUpdateManagerState = FirmwareUpdateManagerState.ApplyingFirmwareUpdate;
                // The old info is deleted before the checks below. New info is written once the
                // bond data is known.
                ResetFirmwareUpdateRecoveryInfo();

                this.firmwareUpdateData = firmwareUpdateData;
                // Reads this.firmwareUpdateData, so it must follow the assignment above.
                InitTotalNbOfBytesToWrite();

                totalNbOfBytesWritten = 0;
                this.progressObserver = progressObserver;

                // Prepare receives the byte total so that later progress can be expressed against
                // it.
                progressHelper.Prepare(totalNbOfBytesToWrite);
                FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.NotIdle;
                progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.Initialising);
                // Assigned through the fields rather than the properties, so no recovery info is
                // written before trustedBondInformation is known.
                isInDFUMode = false;
                criticalChangesMade = false;

                // Checked after the run is marked NotIdle and Initialising. A failure here still
                // passes through the handler, which returns the phase to Idle.
                if (!_hearingModel.RunningInDevice || _hearingModel.DemoMode)
                {
                    throw new InvalidOperationException("Firmware update can only be activated when running in live mode on device");
                }

                if (_hearingSystemLive.GetHearingSystemConfiguration() == HearingSystemConfiguration.NotDefined)
                {
                    throw new InvalidOperationException("Firmware update requires known hearing instruments");
                }

                // Unlike GetHIModeAsync, an instrument that is not in use is accepted here. Only
                // an unknown instrument, or one in NotDefined state, is rejected.
                hearingInstrument = _hearingSystemLive.GetHearingInstrumentWithHIID(hiid);
                if (hearingInstrument == null || hearingInstrument.State == HearingInstrumentState.NotDefined)
                {
                    throw new ArgumentException("Hearing instrument with provided hiid is not part of current hearing system");
                }

                // The checker returns an exception instead of throwing it. A non-null result is
                // logged and thrown into the handler below.
                var ex = CanApplyFirmwareUpdate(hearingInstrument, this.firmwareUpdateData);
                if (ex != null)
                {
                    logger.Error(ex, "CanApplyFirmwareUpdate returned an exception");
                    throw ex;
                }

                // The connection manager's bond data wins. The bond stored with the interrupted
                // update is used only when the manager has none.
                trustedBondInformation = _connectionManager.GetTrustedBondInformation(new Guid(hearingInstrument.UUID));
                if (!trustedBondInformation.HasValue && firmwareUpdateRecoveryInfo.HasValue)
                {
                    trustedBondInformation = firmwareUpdateRecoveryInfo.Value.TrustedBondInformation;
                }

                if (!trustedBondInformation.HasValue)
                {
                    throw new InvalidOperationException("Trusted bond information is not available for hearing instrument");
                }

                // From this point the stored info names this instrument and bond, so an app
                // restart mid-update enters AwaitingRecovery.
                SetFirmwareUpdateRecoveryInfo();

                progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.SwitchingToDFUMode);
                progressHelper.UpdatePreparingPhaseProgress(0.2);

                // A Connecting instrument is waited on until it settles, so the branch below sees
                // Connected or another final state.
                if (hearingInstrument.State == HearingInstrumentState.Connecting)
                {
                    await GetFirmwareUpdateHIModeAsync(hiid);
                }

                // Connected means normal mode: the instrument is told to start DFU mode and is
                // then found again by scanning. Any other state is assumed to be DFU mode already
                // and is only scanned for.
                if (hearingInstrument.State == HearingInstrumentState.Connected)
                {
                    var hiPlatformBinding = _connectionManager.GetHIPlatformBindingForHI(hearingInstrument);

                    if (hiPlatformBinding == null || hiPlatformBinding.HIPlatform == null)
                    {
                        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedUnexpectedError);
                    }

                    await StartDFUMode(hiPlatformBinding.HIPlatform);
                    await FindDFUDevice(switchingToDFUMode: true);

                    // Simulation hook: even after a successful scan, the injected failure clears
                    // the DFU flag and fails as not found.
                    if (simulationMode && simulatedError == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode)
                    {
                        IsInDFUMode = false;
                        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode);
                    }
                }
                else
                {
                    logger.Trace(" - HI is probably already in DFU mode");
                    await FindDFUDevice(switchingToDFUMode: false);
                    if (simulationMode && simulatedError == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode)
                    {
                        IsInDFUMode = false;
                        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode);
                    }

                    // When the interrupted update had already reached DFU mode, the instrument is
                    // first restarted in DFU mode. Afterwards dfuDevice points at the freshly
                    // found device.
                    if (firmwareUpdateRecoveryInfo.HasValue && needsRebootInDFUMode)
                    {
                        await RebootHearingInstrumentInDFUMode();
                    }
                }

                // Each step relies on fields the previous step filled: device, then platform, then
                // bond, then MTU and DFU properties.
                await ConnectDFUDevice();
                await CreateAndConnectDFUPlatform();
                await ObtainTrustedBond();
                await DiscoverDFUPlatform();

                progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.WritingCertificate);
                // Once the certificate is accepted, CriticalChangesMade becomes true, and any
                // later failure is reported with the critical flag set.
                await WriteCertificate();

                progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.WritingChunks);
                await WriteChuncks();

                progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.CompletingUpdate);
                // The restart command is sent only after the instrument reports that all checks
                // passed.
                await UpdateCompleted();
                progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.SwitchingToNormalMode);
                await RebootHearingInstrument();

                // The DFU connection is dropped and firmwareUpdateData cleared before the
                // reconnect. The reconnect is tried twice, and a second failure goes to the
                // handler.
                try
                {
                    DisconnectAndCleanup(true);
                    await WaitForHIConnected();
                }
                catch (Exception reconnectEx)
                {
                    logger.Error(reconnectEx, $"Exception caught when performing {nameof(DisconnectAndCleanup)} and {nameof(WaitForHIConnected)}.");
                    logger.Trace($"{nameof(WaitForHIConnected)} failed. Will retry {nameof(DisconnectAndCleanup)} and {nameof(WaitForHIConnected)} once more.");

                    // The second DisconnectAndCleanup finds the DFU fields already null and only
                    // clears them again.
                    DisconnectAndCleanup(true);
                    await WaitForHIConnected();
                }

                // On success the recovery info is deleted, the simultaneous reboot is unlocked,
                // and the phase returns to Idle so that a new update can start.
                ResetFirmwareUpdateRecoveryInfo();
                _didCompleteApplyFirmwareUpdateAsync = true;

                FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.Ok;
                progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.Idle);
                FirmwareUpdateManagerState = FirmwareUpdateManagerState.Idle;
            }
            catch (ArgumentNullException ex)
            {
                // Every catch forwards to the same handler, which always rethrows. A failed update
                // therefore ends with an exception after cleanup.
                await ApplyFirmwareUpdateHandleException(ex);
            }
            catch (ArgumentException ex)
            {
                await ApplyFirmwareUpdateHandleException(ex);
            }
            catch (InvalidOperationException ex)
            {
                await ApplyFirmwareUpdateHandleException(ex);
            }
            catch (InvalidStateException ex)
            {
                await ApplyFirmwareUpdateHandleException(ex);
            }
            catch (FirmwareUpdateException ex)
            {
                await ApplyFirmwareUpdateHandleException(ex);
            }
            catch (Exception ex)
            {
                await ApplyFirmwareUpdateHandleException(ex);
            }
        }

        public Boolean OngoingFirmwareUpdate()
        {
            // Same test as the guard at the start of ApplyFirmwareUpdateAsync: any phase other
            // than Idle means a run is in progress.
            return FirmwareUpdateProgress.Phase != FirmwareUpdateManagerFirmwareUpdatePhase.Idle;
        }

        private FirmwareUpdateException CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus idleStatus)
        {
            // The exception captures the progress and the critical-changes flag as they are at the
            // moment of failure.
            return new FirmwareUpdateException(idleStatus, progressHelper.FirmwareUpdateProgress, CriticalChangesMade);
        }

        /// <summary>
        /// Fetches one typed property from a platform. A BLE error and a null result both become
        /// FailedHIDisconnected, so callers can use the result without a null check.
        /// </summary>
        private async Task<T> GetProperty<T>(IHIPlatform platform) where T : class, IHIProperty
        {
            T property;
            try
            {
                property = await platform.Get<T>();
            }
            catch (BLEDeviceException ex)
            {
                logger.Error(ex, "### FirmwareUpdateManager GetProperty exception during Get");
                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
            }

            if (property == null)
            {
                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
            }

            return property;
        }

        /// <summary>
        /// Adds the certificate bytes to every chunk's length. Example: a 512-byte certificate with
        /// chunks of 4096 and 2048 bytes gives 6656.
        /// </summary>
        private void InitTotalNbOfBytesToWrite()
        {
            totalNbOfBytesToWrite = 0;
            totalNbOfBytesToWrite += firmwareUpdateData.GetFirmwareCertificateRawData().Length;
            foreach (FirmwareChunkData chunk in firmwareUpdateData.FirmwareChunks)
            {
                totalNbOfBytesToWrite += chunk.ChunkDataLength;
            }
        }

        /// <summary>
        /// Builds the info from the instrument's side and HIID, the bond data and both flags. It
        /// throws if trustedBondInformation has no value.
        /// </summary>
        private void FirmwareUpdateRecoveryInfoSet()
        {
            FirmwareUpdateRecoveryInfo.Set(new FirmwareUpdateRecoveryInfo(hearingInstrument.Side, hearingInstrument.Info.HIID, trustedBondInformation.Value, IsInDFUMode, CriticalChangesMade));
        }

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
        /// Deletes the stored info, so a new instance starts Idle.
        /// </summary>
        private void ResetFirmwareUpdateRecoveryInfo()
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.ResetFirmwareUpdateRecoveryInfo start");
            logger.Trace("FirmwareUpdateManager ResetFirmwareUpdateRecoveryInfo");
            FirmwareUpdateRecoveryInfo.Reset();
        }

        /// <summary>
        /// Asks the normal-mode platform to switch to DFU mode. BLE errors from the switch command
        /// are only logged, because the scan in FindDFUDevice decides whether the switch worked;
        /// failing to get the property itself still throws.
        /// </summary>
        private async Task StartDFUMode(IHIPlatform hiPlatform)
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.StartDFUMode start");
            logger.Trace("FirmwareUpdateManager StartDFUMode");
            progressHelper.UpdatePreparingPhaseProgress(0.4);
            var startDFUProperty = await GetProperty<GNStartDFU>(hiPlatform);
            try
            {
                await startDFUProperty.StartDFUMode();
            }
            catch (BLEDeviceException ex)
            {
                logger.Error(ex, "FirmwareUpdateManager StartDFUMode exception ignored during StartDFUMode");
            }
        }

        /// <summary>
        /// Walks length-prefixed records starting at offset 4. Each record is a length byte, a type
        /// byte and a payload, where the length counts the type byte plus the payload. The first
        /// record with type 18 yields the 8 bytes after its type byte as a UInt64. Example: length
        /// 3 at index 4 and type 7 at index 5 move the index to 8; if data[9] is 18, the id is read
        /// from index 10.
        /// </summary>
        private UInt64? GetCompleteDeviceIDFromFittingData(Byte[] fittingData)
        {
            if (fittingData == null)
            {
                return null;
            }

            var index = 4;
            while (index < fittingData.Length)
            {
                var length = fittingData[index++];
                // A length byte at the very end, with no type byte after it, ends the search with
                // null.
                if (index == fittingData.Length)
                {
                    return null;
                }

                if (fittingData[index] == 18)
                {
                    return BitConverter.ToUInt64(fittingData, index + 1);
                }

                index += length;
            }

            return null;
        }

        /// <summary>
        /// Scan callback, called for each advertisement. A plain package is wrapped as an
        /// HIAdvertisementPackage before matching.
        /// </summary>
        private void FoundScannedDevice(IBLEDevice device, BLEAdvertisementPackage advertisementPackage, Int32 rssi)
        {
            if (advertisementPackage == null)
            {
                return;
            }

            var hiAdvertisementPackage = advertisementPackage as HIAdvertisementPackage ?? new HIAdvertisementPackage(advertisementPackage);
            // A match on either the complete device id parsed from the fitting data or the serial
            // number identifies the target. The first match stops scanning and releases the
            // waiter.
            var completeDeviceIdMatches = hiAdvertisementPackage.CompleteDeviceId == GetCompleteDeviceIDFromFittingData(hearingInstrument.FittingData);
            var serialNumberMatches = hiAdvertisementPackage.SerialnumberAsLong == hearingInstrument.Info.SerialNumberAsLong;
            if (completeDeviceIdMatches || serialNumberMatches)
            {
                logger.Trace("Found device in dfu mode");
                dfuDevice = device;
                _bleManager.StopScanning();
                FindDFUDeviceMRE.Set();
            }
        }

        /// <summary>
        /// Scans for up to 30 seconds for the target's advertisement. A timeout is reported as
        /// FailedHINotFoundInDFUMode when the instrument was just told to switch, and as
        /// FailedHIDisconnected when it was expected to be in DFU mode already. Success sets the
        /// DFU flag, which writes recovery info.
        /// </summary>
        private async Task FindDFUDevice(Boolean switchingToDFUMode)
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.FindDFUDevice start");
            logger.Trace("FirmwareUpdateManager FindDFUDevice SwitchingToDFUMode: {0}", switchingToDFUMode);
            progressHelper.UpdatePreparingPhaseProgress(0.6);
            // Cleared before scanning, so a device from an earlier scan cannot count as found.
            dfuDevice = null;
            FindDFUDeviceMRE.Reset();
            _bleManager.StartScanning(FoundScannedDevice);
            await Task.Run(() => FindDFUDeviceMRE.WaitOne(30000));
            if (dfuDevice == null)
            {
                _bleManager.StopScanning();
                if (switchingToDFUMode)
                {
                    throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode);
                }

                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
            }

            IsInDFUMode = true;
        }

        /// <summary>
        /// Connects to the scanned DFU device with a 5-second timeout. The connection method
        /// follows the mobile device capability.
        /// </summary>
        private async Task ConnectDFUDevice()
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.ConnectDFUDevice start");
            logger.Trace("FirmwareUpdateManager ConnectDFUDevice");
            var dfuDeviceState = default(BLEDeviceState);
            try
            {
                dfuDeviceState = await dfuDevice.Connect(5000, _mobileDeviceCapabilities.RequiredConnectionMethod == MobileDevice.ConnectionMethod.Auto);
            }
            catch (BLEDeviceDisconnectedException ex)
            {
                logger.Error(ex, "ConnectDFUDevice exception during dfuDevice.Connect");
                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
            }
            catch (BLEDeviceException ex)
            {
                // Other BLE errors are only logged. dfuDeviceState keeps its default value, and
                // the state check below decides the outcome.
                logger.Error(ex, "ConnectDFUDevice exception during dfuDevice.Connect");
            }

            if (dfuDeviceState == BLEDeviceState.Connected)
            {
                logger.Trace("DFU device connected");
            }
            else
            {
                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
            }
        }

        /// <summary>
        /// Opens a platform on the DFU device limited to the DFU service. A null platform, or one
        /// that is not Connected, fails as disconnected.
        /// </summary>
        private async Task CreateAndConnectDFUPlatform()
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.CreateAndConnectDFUPlatform start");
            logger.Trace("FirmwareUpdateManager CreateAndConnectDFUPlatform");
            dfuPlatform = null;
            try
            {
                dfuPlatform = await _platformDeviceManager.Connect(dfuDevice, new List<Guid> { GNConstants.DFUService }, default(CancellationToken));
            }
            catch (BLEDeviceDisconnectedException ex)
            {
                logger.Error(ex, "CreateAndConnectDFUPlatform exception during platformDeviceManager");
                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
            }
            catch (BLEDeviceException ex)
            {
                logger.Error(ex, "CreateAndConnectDFUPlatform exception during platformDeviceManager");
            }

            if (dfuPlatform != null && dfuPlatform.State == HIPlatformConnectionState.Connected)
            {
                logger.Trace(" - DFU platform created and connected - State: {0}", dfuPlatform.State);
            }
            else
            {
                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
            }
        }

        /// <summary>
        /// Bonds with the DFU platform using the method the platform reports:
        /// CreateTrustedBondForDFU, or EstablishTrustedBond with the stored bond data. Auth errors
        /// other than SharedIndexNotSupported, and BLE read or write errors, are retried after 2
        /// seconds. Any other BLE error fails at once.
        /// </summary>
        private async Task ObtainTrustedBond()
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.ObtainTrustedBond start");
            logger.Trace("FirmwareUpdateManager ObtainTrustedBond");
            var recoverableExceptionDuringTrustedBondEstablishment = false;
            var nbOfRetryAttempts = 0;
            do
            {
                // The bond method is read again on every attempt.
                var trustedBondMethod = dfuPlatform.TrustedBondMethod;
                var dfuPlatformMethodName = "";
                logger.Trace("TrustedBondMethod: {0}", trustedBondMethod);
                try
                {
                    if (recoverableExceptionDuringTrustedBondEstablishment)
                    {
                        // Allows up to 10 retries after the first attempt, each after a 2-second
                        // delay. The failure that would start an 11th retry throws instead.
                        // Example: 11 failed attempts spend about 20 seconds in delays before
                        // FailedHIDisconnected.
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
                    }
                    else
                    {
                        dfuPlatformMethodName = "EstablishTrustedBond";
                        await dfuPlatform.EstablishTrustedBond(trustedBondInformation.Value);
                    }
                }
                catch (AuthException ex)
                {
                    logger.Error(ex, "ObtainTrustedBond exception during dfuPlatform. {0}", dfuPlatformMethodName);
                    // SharedIndexNotSupportedException is not retried; it fails with
                    // FailedTrustedBondEstablishment.
                    if (ex is SharedIndexNotSupportedException)
                    {
                        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedTrustedBondEstablishment);
                    }

                    recoverableExceptionDuringTrustedBondEstablishment = true;
                }
                catch (BLEDeviceException ex)
                {
                    logger.Error(ex, "ObtainTrustedBond exception during dfuPlatform. {0}", dfuPlatformMethodName);
                    if (ex is BLEDeviceWriteException || ex is BLEDeviceReadException)
                    {
                        recoverableExceptionDuringTrustedBondEstablishment = true;
                    }
                    else
                    {
                        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
                    }
                }
            } while (recoverableExceptionDuringTrustedBondEstablishment);

            // Even when no exception occurred, the platform must end in TrustedBondEstablished.
            if (dfuPlatform.State == HIPlatformConnectionState.TrustedBondEstablished)
            {
                logger.Trace("DFU platform trusted bond established - State: {0}", dfuPlatform.State.ToString());
            }
            else
            {
                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
            }
        }

        /// <summary>
        /// Gets the MTU property, asks the device for an MTU of 176, then reads the MTU actually in
        /// use and derives the packet size from it.
        /// </summary>
        private async Task DiscoverDFUPlatform()
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.DiscoverDFUPlatform start");
            logger.Trace("FirmwareUpdateManager DiscoverDFUPlatform");
            var mtuProperty = await GetProperty<DFUMtu>(dfuPlatform);
            try
            {
                if (dfuPlatform != null && dfuPlatform.Device != null)
                {
                    await dfuPlatform.Device.RequestMTU(176u);
                }

                var mtu = await mtuProperty.ReadMTU();
                // The packet size is the MTU less 3 bytes, rounded down to an even count. Example:
                // 176 gives 173, which the mask turns into 172; 23 gives 20.
                mtuSize = (UInt16)(mtu - 3) & ~1;
            }
            catch (BLEDeviceException ex)
            {
                logger.Trace(ex, "DiscoverDFUPlatform exception during mtuProperty. ReadMTU");
                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
            }

            // The notify and command properties are kept in fields for the write and command
            // steps.
            dfuPlatformNotifyProperty = await GetProperty<PlatformNotify>(dfuPlatform);
            dfuPlatformCommandProperty = await GetProperty<PlatformCommand>(dfuPlatform);
            progressHelper.UpdatePreparingPhaseProgress(1d);
        }

        /// <summary>
        /// Sends data in packets of at most mtuSize bytes, then waits for one notify response. It
        /// returns that response's status byte, or -1 when the response is missing or is not a DFU
        /// status frame. Example: 400 bytes with mtuSize 172 go out as packets of 172, 172 and 56
        /// bytes.
        /// </summary>
        private async Task<Int32> WriteDataToProperty(IHIProperty property, Byte[] data)
        {
            var nbOfBytesToWrite = data.Length;
            var nbOfBytesWritten = 0;
            // The notify property is reset before the first packet, and the response is awaited
            // only after the last packet.
            dfuPlatformNotifyProperty.Reset();
            while (nbOfBytesToWrite > 0)
            {
                var packet = new Byte[Math.Min(nbOfBytesToWrite, mtuSize)];
                nbOfBytesToWrite -= packet.Length;
                Array.Copy(data, nbOfBytesWritten, packet, 0, packet.Length);
                nbOfBytesWritten += packet.Length;
                // The run total grows before the write completes. A failed write throws and ends
                // the run.
                totalNbOfBytesWritten += packet.Length;
                try
                {
                    await property.Write(packet);
                }
                catch (BLEDeviceException ex)
                {
                    logger.Error(ex, "WriteDataToProperty exception during Write");
                    throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
                }
            }

            Byte[] response = null;
            try
            {
                response = await dfuPlatformNotifyProperty.WaitForResponse();
            }
            catch (BLEDeviceException ex)
            {
                logger.Error(ex, "FirmwareUpdateManager WriteDataToProperty exception during platformNotifyProperty.WaitForResponse");
                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
            }

            if (response != null && response.Length >= DFUNotifyResponseLength)
            {
                logger.Trace("Response: {0}", new global::Common.Logging.LogArgumentDeferred(() => BitConverter.ToString(response)));
                if (response.Length == DFUNotifyResponseDFUStatusLength && response[DFUNotifyResponseTypeOffset] == DFUNotifyResponseTypeDFUStatus)
                {
                    return response[DFUNotifyResponseStatusOffset];
                }
            }

            return -1;
        }

        /// <summary>
        /// Sends the certificate and accepts only a RequestNextData answer. After that, progress
        /// reaches step 1 of the chunk count plus one, and CriticalChangesMade turns true.
        /// </summary>
        private async Task WriteCertificate()
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.WriteCertificate start");
            logger.Trace("FirmwareUpdateManager WriteCertificate");
            var certificateProperty = await GetProperty<DFUCertificateWrt>(dfuPlatform);
            var dfuCertificate = firmwareUpdateData.GetFirmwareCertificateRawData();
            var nbOfBytesToWrite = dfuCertificate.Length;
            var nbOfBytesWritten = 0;
            Int32 status;
            if (simulationMode)
            {
                // Simulation skips the transfer but still fails if the DFU device dropped, then
                // applies any injected certificate error.
                await Task.Delay(100);
                totalNbOfBytesWritten += nbOfBytesToWrite;
                status = DFUNotifyResponseStatusRequestNextData;
                if (dfuDevice == null || dfuDevice.State != BLEDeviceState.Connected)
                {
                    throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
                }

                if (simulatedError == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedCertificateError)
                {
                    throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedCertificateError);
                }
            }
            else
            {
                status = await WriteDataToProperty(certificateProperty, dfuCertificate);
            }

            if (status == DFUNotifyResponseStatusRequestNextData)
            {
                nbOfBytesWritten += dfuCertificate.Length;
                logger.Debug("Certificate successfully written ({0} of {1} bytes)", nbOfBytesWritten, nbOfBytesToWrite);
                // Writing progress counts the certificate as step 1 of the chunk count plus one.
                // Example: with 3 chunks, the certificate is step 1 of 4.
                progressHelper.UpdateWritingPhaseProgress(1, firmwareUpdateData.FirmwareChunks.Count + 1, totalNbOfBytesWritten, totalNbOfBytesToWrite);
                CriticalChangesMade = true;
            }
            else
            {
                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedCertificateError);
            }
        }

        /// <summary>
        /// Sends every chunk in order, each with its own response check. The first chunk not
        /// answered with RequestNextData fails the run with FailedChunkError. Example: with 3
        /// chunks, the progress steps are 2, 3 and 4 of 4.
        /// </summary>
        private async Task WriteChuncks()
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.WriteChuncks start");
            logger.Trace("FirmwareUpdateManager WriteChuncks");
            var dfuFlashWriteProperty = await GetProperty<DFUFlashWrt>(dfuPlatform);
            // The sum of chunk lengths is used only in the debug log.
            var nbOfBytesToWrite = 0;
            foreach (FirmwareChunkData chunk in firmwareUpdateData.FirmwareChunks)
            {
                nbOfBytesToWrite += chunk.ChunkDataLength;
            }

            var nbOfBytesWritten = 0;
            var nbOfChunksWritten = 0;
            foreach (FirmwareChunkData chunk in firmwareUpdateData.FirmwareChunks)
            {
                Int32 status;
                if (simulationMode)
                {
                    await Task.Delay(100);
                    totalNbOfBytesWritten += chunk.ChunkDataLength;
                    status = DFUNotifyResponseStatusRequestNextData;
                    if (dfuDevice == null || dfuDevice.State != BLEDeviceState.Connected)
                    {
                        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
                    }

                    if (simulatedError == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedChunkError)
                    {
                        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedChunkError);
                    }
                }
                else
                {
                    // Each chunk is passed whole to WriteDataToProperty, which splits it into
                    // MTU-sized packets.
                    status = await WriteDataToProperty(dfuFlashWriteProperty, chunk.Data);
                }

                if (status == DFUNotifyResponseStatusRequestNextData)
                {
                    nbOfBytesWritten += chunk.ChunkDataLength;
                    nbOfChunksWritten++;
                    logger.Debug("Chunk successfully written at 0x{0} ({1} of {2} bytes)", chunk.DestinationAddress.ToString("X8"), nbOfBytesWritten, nbOfBytesToWrite);
                    progressHelper.UpdateWritingPhaseProgress(nbOfChunksWritten + 1, firmwareUpdateData.FirmwareChunks.Count + 1, totalNbOfBytesWritten, totalNbOfBytesToWrite);
                }
                else
                {
                    throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedChunkError);
                }
            }
        }

        /// <summary>
        /// Sends one command byte. Without a command property, as after DisconnectAndCleanup, the
        /// command is skipped and only logged.
        /// </summary>
        private async Task WriteCommand(Byte command)
        {
            if (dfuPlatformCommandProperty != null)
            {
                await dfuPlatformCommandProperty.Write(new Byte[] { command });
            }
            else
            {
                logger.Trace("FirmwareUpdateManager WriteCommand command ignored (as hi is probably not in dfu mode anymore)");
            }
        }

        /// <summary>
        /// Notify handler during UpdateCompleted. Any DFU status frame ends the wait, but only
        /// AllChecksPassed marks success.
        /// </summary>
        private void PlatformNotifyPropertyOnPropertyChangedUpdateCompleted(IHIProperty property)
        {
            var response = property.Data;
            if (response != null && response.Length >= DFUNotifyResponseLength)
            {
                logger.Trace("Response: {0}", new global::Common.Logging.LogArgumentDeferred(() => BitConverter.ToString(response)));
                if (response.Length == DFUNotifyResponseDFUStatusLength && response[DFUNotifyResponseTypeOffset] == DFUNotifyResponseTypeDFUStatus)
                {
                    if (response[DFUNotifyResponseStatusOffset] == DFUNotifyResponseStatusAllChecksPassed)
                    {
                        updateCompletedSucceeded = true;
                    }

                    UpdateCompletedMRE.Set();
                }
            }
        }

        /// <summary>
        /// Sends UpdateComplete and waits up to 40 seconds for the verdict. A 2-second timer
        /// advances the completing progress on each tick and ends the wait early if the DFU device
        /// drops. In simulation it reports success after 8 ticks.
        /// </summary>
        private async Task UpdateCompleted()
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.UpdateCompleted start");
            logger.Trace("FirmwareUpdateManager UpdateCompleted");
            var timer = new Common.Timer(TimeSpan.FromSeconds(2d));
            var nbOfTimerTicks = 0;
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

                if (dfuDevice == null || dfuDevice.State != BLEDeviceState.Connected)
                {
                    UpdateCompletedMRE.Set();
                    return;
                }

                // The timer is restarted after each tick while the device stays connected.
                timer.Restart();
            };
            timer.StartTimer();

            // The handler is attached before the command goes out, so the answer cannot arrive
            // unobserved.
            dfuPlatformNotifyProperty.OnPropertyChanged += PlatformNotifyPropertyOnPropertyChangedUpdateCompleted;
            updateCompletedSucceeded = false;
            UpdateCompletedMRE.Reset();

            if (simulationMode)
            {
                if (simulatedError == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedUpdateCompleteError)
                {
                    // Each early exit detaches the handler and stops the timer before throwing,
                    // just as the normal path does after the wait.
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
                catch (BLEDeviceException ex)
                {
                    logger.Error(ex, "UpdateCompleted exception during WriteCommand(UpdateComplete)");
                    dfuPlatformNotifyProperty.OnPropertyChanged -= PlatformNotifyPropertyOnPropertyChangedUpdateCompleted;
                    timer.StopTimer();
                    timer = null;
                    throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
                }
            }

            // The wait ends at a status frame, at a device drop seen by the timer, or after 40
            // seconds.
            await Task.Run(() => UpdateCompletedMRE.WaitOne(40000));
            dfuPlatformNotifyProperty.OnPropertyChanged -= PlatformNotifyPropertyOnPropertyChangedUpdateCompleted;
            timer.StopTimer();
            timer = null;

            // Without success, a dropped DFU device is reported as disconnected. A device that is
            // still connected but rejected the update or never answered is reported as an
            // update-complete failure.
            if (!updateCompletedSucceeded)
            {
                if (dfuDevice == null || dfuDevice.State != BLEDeviceState.Connected)
                {
                    throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
                }

                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedUpdateCompleteError);
            }
        }

        /// <summary>
        /// Sends Restart. BLE errors are logged and swallowed, so callers continue. Passing false
        /// for updateProgress skips resetting the rebooting progress, as the recovery paths do.
        /// </summary>
        private async Task RebootHearingInstrument(Boolean updateProgress = true)
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.RebootHearingInstrument start");
            logger.Trace("FirmwareUpdateManager RebootHearingInstrument");
            if (updateProgress)
            {
                progressHelper.UpdateRebootingPhaseProgress(0d);
            }

            try
            {
                await WriteCommand(DFUCommandRestart);
            }
            catch (BLEDeviceException ex)
            {
                logger.Error(ex, "RebootHearingInstrument exception ignored during WriteCommand(Restart)");
            }
        }

        /// <summary>
        /// Restarts an instrument found in DFU mode during recovery and brings it back to a fresh
        /// DFU connection. It does a full connect, bond and discover, sends the restart, and
        /// disconnects while keeping firmwareUpdateData. It then waits 15 seconds before finding
        /// the instrument again.
        /// </summary>
        private async Task RebootHearingInstrumentInDFUMode()
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.RebootHearingInstrumentInDFUMode start");
            logger.Trace("FirmwareUpdateManager RebootHearingInstrumentInDFUMode");
            await ConnectDFUDevice();
            await CreateAndConnectDFUPlatform();
            await ObtainTrustedBond();
            await DiscoverDFUPlatform();
            await RebootHearingInstrument(updateProgress: false);
            DisconnectAndCleanup(false);
            // Cleared so that the restart is done only once per instance.
            needsRebootInDFUMode = false;
            await Task.Delay(15000);

            // After the wait, the instrument is either back in normal mode and gets switched to
            // DFU mode again, or it is still out of reach and is scanned for as if already in DFU
            // mode.
            if (hearingInstrument.State == HearingInstrumentState.Connecting)
            {
                await GetFirmwareUpdateHIModeAsync(hearingInstrument.Info.HIID);
            }

            if (hearingInstrument.State == HearingInstrumentState.Connected)
            {
                var hiPlatformBinding = _connectionManager.GetHIPlatformBindingForHI(hearingInstrument);
                if (hiPlatformBinding == null || hiPlatformBinding.HIPlatform == null)
                {
                    throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedUnexpectedError);
                }

                await StartDFUMode(hiPlatformBinding.HIPlatform);
                await FindDFUDevice(switchingToDFUMode: true);
            }
            else
            {
                logger.Trace("HI is probably rebooted to DFU mode");
                await FindDFUDevice(switchingToDFUMode: false);
            }
        }

        /// <summary>
        /// Disconnects the DFU platform, if there is one, and clears all DFU fields. Passing false
        /// for cleanupFirmwareUpdateData keeps the update data for a run that continues.
        /// </summary>
        private void DisconnectAndCleanup(Boolean cleanupFirmwareUpdateData = true)
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.DisconnectAndCleanup start");
            logger.Trace("FirmwareUpdateManager DisconnectAndCleanup");
            if (dfuPlatform != null)
            {
                _platformDeviceManager.Disconnect(dfuPlatform);
            }

            if (cleanupFirmwareUpdateData)
            {
                firmwareUpdateData = null;
            }

            dfuPlatform = null;
            dfuDevice = null;
            dfuPlatformNotifyProperty = null;
            dfuPlatformCommandProperty = null;
        }

        /// <summary>
        /// Handler for WaitForHIConnected. Seeing the instrument Connecting or Connected means it
        /// has left DFU mode, so the flag is cleared, and Connected releases the wait.
        /// ConnectingProgress changes feed the rebooting progress.
        /// </summary>
        private void HearingInstrumentOnPropertyChangedWaitForHIConnected(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyUtility.GetPropertyName<HearingInstrumentState>(() => hearingInstrument.State))
            {
                if (hearingInstrument.State == HearingInstrumentState.Connecting || hearingInstrument.State == HearingInstrumentState.Connected)
                {
                    IsInDFUMode = false;
                    if (hearingInstrument.State == HearingInstrumentState.Connected)
                    {
                        progressHelper.UpdateRebootingPhaseProgress(hearingInstrument.ConnectingProgress);
                        WaitForHIConnectedMRE.Set();
                    }
                }
            }
            else if (e.PropertyName == PropertyUtility.GetPropertyName<Double>(() => hearingInstrument.ConnectingProgress))
            {
                progressHelper.UpdateRebootingPhaseProgress(hearingInstrument.ConnectingProgress);
            }
        }

        /// <summary>
        /// Handler for the recovery wait in ApplyFirmwareUpdateHandleException. It releases the
        /// wait only on Connected and leaves the DFU flag alone.
        /// </summary>
        private void HearingInstrumentOnPropertyChangedWaitForHIConnectedException(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyUtility.GetPropertyName<HearingInstrumentState>(() => hearingInstrument.State))
            {
                if (hearingInstrument.State == HearingInstrumentState.Connected)
                {
                    WaitForHIConnectedMRE.Set();
                }
            }
        }

        /// <summary>
        /// Refreshes the device cache, drops the normal-mode link, waits, and connects again.
        /// Nothing happens when the instrument has no bound platform device.
        /// </summary>
        private async Task ReconnectWithDelay(TimeSpan delay)
        {
            var hiPlatformBinding = _connectionManager.GetHIPlatformBindingForHI(hearingInstrument);
            var device = hiPlatformBinding?.HIPlatform?.Device;
            if (device != null)
            {
                await device.RefreshDeviceCache();
                await device.Disconnect();
                await Task.Delay(delay);
                await device.Connect(-1, _mobileDeviceCapabilities.RequiredConnectionMethod == MobileDevice.ConnectionMethod.Auto);
            }
        }

        /// <summary>
        /// Forces a reconnect after 10 seconds. If the instrument is then not Connected, it waits
        /// up to 30 seconds, plus another 30 if it is still Connecting. A final state other than
        /// Connected fails as FailedRebootError when the DFU flag is still set, and as
        /// FailedHIDisconnected otherwise.
        /// </summary>
        private async Task WaitForHIConnected()
        {
            _tracer.Log("RFU/DFU", "FirmwareUpdateManager.WaitForHIConnected start");
            logger.Trace("FirmwareUpdateManager WaitForHIConnected");
            await ReconnectWithDelay(TimeSpan.FromSeconds(10d));

            if (hearingInstrument.State != HearingInstrumentState.Connected)
            {
                hearingInstrument.PropertyChanged += HearingInstrumentOnPropertyChangedWaitForHIConnected;
                WaitForHIConnectedMRE.Reset();
                await Task.Run(() => WaitForHIConnectedMRE.WaitOne(30000));
                if (hearingInstrument.State == HearingInstrumentState.Connecting)
                {
                    await Task.Run(() => WaitForHIConnectedMRE.WaitOne(30000));
                }

                hearingInstrument.PropertyChanged -= HearingInstrumentOnPropertyChangedWaitForHIConnected;

                if (hearingInstrument.State != HearingInstrumentState.Connected)
                {
                    if (IsInDFUMode)
                    {
                        throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedRebootError);
                    }

                    throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected);
                }
            }
            else
            {
                // Already connected, so the DFU flag is cleared directly.
                IsInDFUMode = false;
                progressHelper.UpdateRebootingPhaseProgress(hearingInstrument.ConnectingProgress);
            }
        }

        /// <summary>
        /// Maps the exception to an idle status: FailedWrongArgument, FailedInvalidOperation,
        /// FailedInvalidState, the update exception's own status, or FailedUnexpectedError. It then
        /// tries to bring the instrument back to normal mode, cleans up, returns the state to Idle
        /// and rethrows.
        /// </summary>
        private async Task ApplyFirmwareUpdateHandleException(Exception exception)
        {
            logger.Error(exception, "ApplyFirmwareUpdateAsync");

            if (exception is ArgumentNullException || exception is ArgumentException)
            {
                FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedWrongArgument;
            }
            else if (exception is InvalidOperationException)
            {
                FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedInvalidOperation;
            }
            else if (exception is InvalidStateException)
            {
                FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedInvalidState;
            }
            else if (exception is FirmwareUpdateException)
            {
                FirmwareUpdateIdleStatus = (exception as FirmwareUpdateException).IdleStatus;
                if (FirmwareUpdateIdleStatus == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected ||
                    FirmwareUpdateIdleStatus == FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode)
                {
                    // Disconnected or not-found failures are reported as FailedBluetoothOff when
                    // the BLE manager is not PoweredOn.
                    if (_bleManager.State != BLEState.PoweredOn)
                    {
                        FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedBluetoothOff;
                    }
                }
            }
            else
            {
                FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedUnexpectedError;
            }
            
            logger.Error("FirmwareUpdateIdleStatus: {0}, IsInDFUMode: {1}, CriticalChangesMade: {2}", FirmwareUpdateIdleStatus, IsInDFUMode, CriticalChangesMade);

            if (exception is FirmwareUpdateException)
            {
                FirmwareUpdateProgress firmwareUpdateProgress = progressHelper.FirmwareUpdateProgress;
                // The reconnect wait runs only for update failures past Initialising. An
                // instrument still in DFU mode is told to restart first.
                if (firmwareUpdateProgress.Phase != FirmwareUpdateManagerFirmwareUpdatePhase.Initialising)
                {
                    if (IsInDFUMode)
                    {
                        await RebootHearingInstrument(updateProgress: false);
                    }

                    hearingInstrument.PropertyChanged += HearingInstrumentOnPropertyChangedWaitForHIConnectedException;
                    WaitForHIConnectedMRE.Reset();
                    // Waits 10 seconds for Connected. If the instrument is Connecting by then, it
                    // has left DFU mode and gets 30 more seconds.
                    await Task.Run(() => WaitForHIConnectedMRE.WaitOne(10000));
                    if (hearingInstrument.State == HearingInstrumentState.Connecting)
                    {
                        IsInDFUMode = false;
                        await Task.Run(() => WaitForHIConnectedMRE.WaitOne(30000));
                    }

                    if (hearingInstrument.State == HearingInstrumentState.Connected)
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

            // Cleanup runs for every failure: firmwareUpdateData is cleared and the recovery info
            // deleted, so a failed run ends Idle rather than AwaitingRecovery.
            DisconnectAndCleanup();

            ResetFirmwareUpdateRecoveryInfo();
            // Setting the phase to Idle reopens the guard at the start of
            // ApplyFirmwareUpdateAsync.
            progressHelper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.Idle, false);
            FirmwareUpdateManagerState = FirmwareUpdateManagerState.Idle;

            if (exception is FirmwareUpdateException)
            {
                var firmwareUpdateException = exception as FirmwareUpdateException;
                // Outside simulation, an update exception that flags rollback is rebuilt with
                // false as its critical argument when the instrument is no longer in DFU mode. Its
                // status and progress are kept.
                if (!simulationMode && firmwareUpdateException.RollbackRequired && !IsInDFUMode)
                {
                    exception = new FirmwareUpdateException(firmwareUpdateException.IdleStatus, firmwareUpdateException.FailedWithProgress, false);
                }
            }
            throw exception;
        }

        /// <summary>
        /// Method to make sure that firmware update is possible no matter what the current situation is.
        /// </summary>
        /// <param name="hearingInstrument"></param>
        /// <param name="firmwareUpdateData"></param>
        /// <returns></returns>
        public Exception CanApplyFirmwareUpdate(IHearingInstrument hearingInstrument, FirmwareUpdateData firmwareUpdateData)
        {
            // Delegates to the static checker. The result is an exception to throw, or null when
            // the update may proceed.
            return FirmwareUpdateChecker.CanApplyFirmwareUpdate(hearingInstrument, firmwareUpdateData);
        }

        /// <summary>
        /// Restarts both instruments of a binaural system through their DFU platforms. Each paired
        /// instrument is first taken into DFU mode and fully connected, and its DFU objects are
        /// stashed per side. Only then are both restarted close together, their DFU links dropped,
        /// and the system polled until it is fully connected.
        /// </summary>
        public async Task RebootHearingInstrumentsSimultaneouslyAsync()
        {
            logger.Trace("RebootBothHiSimultaneously");

            if (!_hearingModel.RunningInDevice || _hearingModel.DemoMode)
            {
                throw new InvalidOperationException("This operation can only be activated when running in live mode on device");
            }

            if (_hearingSystemLive.GetHearingSystemConfiguration() != HearingSystemConfiguration.Binaural)
            {
                throw new InvalidOperationException("Only binaural HearingSystemConfiguration is valid for this operation.");
            }

            if (!_didCompleteApplyFirmwareUpdateAsync)
            {
                throw new InvalidOperationException("This operation can only be activated after running ApplyFirmwareUpdateAsync has completed.");
            }

            if (_hearingSystemLive.IsAnyHIsCharging())
            {
                throw new InvalidOperationException("This operation can not be performed while any hearing instrument is charging.");
            }

            IBLEDevice leftDfuDevice = null;
            IBLEDevice rightDfuDevice = null;
            IHIPlatform leftDfuPlatform = null;
            IHIPlatform rightDfuPlatform = null;
            PlatformNotify leftDfuPlatformNotifyProperty = null;
            PlatformCommand leftDfuPlatformCommandProperty = null;
            PlatformNotify rightDfuPlatformNotifyProperty = null;
            PlatformCommand rightDfuPlatformCommandProperty = null;

            // The same list is used by every loop and by the catch, so both sides are handled in
            // the same order.
            var hearingInstruments = _hearingModel.CurrentHearingSystem.GetPairedHearingInstruments();
            try
            {
                foreach (var hi in hearingInstruments)
                {
                    var side = hi.Side.ToString();
                    logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {side} | Get device");
                    // The shared target is switched per side because FindDFUDevice and the
                    // recovery-info writer read it.
                    hearingInstrument = hi;
                    var binding = _connectionManager.GetHIPlatformBindingForHI(hi);
                    var device = binding?.HIPlatform?.Device;
                    if (device.State != BLEDeviceState.Connected)
                    {
                        logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {side} | Trying to connect to device");
                        // A normal-mode link that is down is reconnected with a 15-second timeout.
                        await device.Connect(15000, _mobileDeviceCapabilities.RequiredConnectionMethod == MobileDevice.ConnectionMethod.Auto);
                    }

                    logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {side} | state is {device.State}");
                    ThrowIfNotConnected(device);

                    logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {side} | {nameof(StartDFUMode)}");
                    await StartDFUMode(binding.HIPlatform); // Should throw if disconnected and not reaching DFU mode

                    logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {side} | {nameof(FindDFUDevice)}");
                    // Fetched before FindDFUDevice because that call can set IsInDFUMode, whose
                    // setter writes recovery info from this bond data and the current instrument.
                    trustedBondInformation = _connectionManager.GetTrustedBondInformation(new Guid(hi.UUID));
                    await FindDFUDevice(switchingToDFUMode: true);

                    logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {side} | {nameof(ConnectDFUDevice)}");
                    await ConnectDFUDevice();

                    logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {side} | {nameof(CreateAndConnectDFUPlatform)}");
                    await CreateAndConnectDFUPlatform();

                    logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {side} | {nameof(ObtainTrustedBond)}");
                    await ObtainTrustedBond();

                    logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {side} | {nameof(DiscoverDFUPlatform)}");
                    await DiscoverDFUPlatform();

                    // The shared DFU fields are copied into per-side locals, since the next side's
                    // steps overwrite them.
                    if (hi.Side == HearingInstrumentSide.Left)
                    {
                        leftDfuDevice = dfuDevice;
                        leftDfuPlatform = dfuPlatform;
                        leftDfuPlatformNotifyProperty = dfuPlatformNotifyProperty;
                        leftDfuPlatformCommandProperty = dfuPlatformCommandProperty;
                    }
                    else
                    {
                        rightDfuDevice = dfuDevice;
                        rightDfuPlatform = dfuPlatform;
                        rightDfuPlatformNotifyProperty = dfuPlatformNotifyProperty;
                        rightDfuPlatformCommandProperty = dfuPlatformCommandProperty;
                    }
                }

                logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {"left"} state is {leftDfuDevice.State}");
                logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {"right"} state is {rightDfuDevice.State}");

                logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: ThrowIfNotConnected.");
                // Both DFU links must still be up before any restart is sent.
                ThrowIfNotConnected(leftDfuDevice);
                ThrowIfNotConnected(rightDfuDevice);

                var isFirstSide = true;
                foreach (var hi in hearingInstruments)
                {
                    var side = hi.Side.ToString();
                    if (hi.Side == HearingInstrumentSide.Left)
                    {
                        // Each side's DFU objects are put back into the shared fields before the
                        // shared helpers use them.
                        SetDfuMembers(leftDfuDevice, leftDfuPlatform, leftDfuPlatformNotifyProperty, leftDfuPlatformCommandProperty);
                    }
                    else
                    {
                        SetDfuMembers(rightDfuDevice, rightDfuPlatform, rightDfuPlatformNotifyProperty, rightDfuPlatformCommandProperty);
                    }

                    logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {side} | {nameof(RebootHearingInstrument)}");

                    if (isFirstSide)
                    {
                        // Reboot the first side before the other, but don't wait for it to complete
                        isFirstSide = false;
                        RebootHearingInstrument();
                    }
                    else
                    {
                        // The second side's restart is awaited.
                        await RebootHearingInstrument();
                    }
                }

                foreach (var hi in hearingInstruments)
                {
                    var side = hi.Side.ToString();
                    if (hi.Side == HearingInstrumentSide.Left)
                    {
                        SetDfuMembers(leftDfuDevice, leftDfuPlatform, leftDfuPlatformNotifyProperty, leftDfuPlatformCommandProperty);
                    }
                    else
                    {
                        SetDfuMembers(rightDfuDevice, rightDfuPlatform, rightDfuPlatformNotifyProperty, rightDfuPlatformCommandProperty);
                    }

                    logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {side} | {nameof(DisconnectAndCleanup)}");
                    // Drops each side's DFU link. The default argument also clears
                    // firmwareUpdateData.
                    DisconnectAndCleanup();
                }

                // Polls once per second, for up to 15 checks. Example: elapsed runs 0, 1000, ...,
                // 14000, so the last check comes after 14 seconds of delay, followed by one more
                // second of delay without a check.
                for (int elapsed = 0, step = 1000, timeout = 15000; elapsed < timeout; elapsed += step)
                {
                    if (_hearingModel.CurrentHearingSystem.HearingSystemFullyConnected())
                    {
                        logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: HearingSystemFullyConnected !");
                        break;
                    }
                    logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: Waiting for HearingSystemFullyConnected.");

                    await Task.Delay(step);
                }

                logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: ThrowIfNotConnected.");
                foreach (var hi in hearingInstruments)
                {
                    // Every paired instrument must be Connected after the wait; otherwise the run
                    // fails with FailedPostInstallationReboot.
                    ThrowIfNotConnected(hi);
                }

                // Assigned through the field, so no recovery info is rewritten just before it is
                // deleted.
                isInDFUMode = false;
                ResetFirmwareUpdateRecoveryInfo();
                logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: Done.");
            }
            catch (Exception exception)
            {
                // If an exception occurs on either device, clean up by disconnecting device(s)
                foreach (var hi in hearingInstruments)
                {
                    var side = hi.Side.ToString();
                    // Cleanup covers both sides, including a side that never reached DFU mode;
                    // SetDfuMembers then installs nulls, and DisconnectAndCleanup skips the
                    // disconnect.
                    if (hi.Side == HearingInstrumentSide.Left)
                    {
                        SetDfuMembers(leftDfuDevice, leftDfuPlatform, leftDfuPlatformNotifyProperty, leftDfuPlatformCommandProperty);
                    }
                    else
                    {
                        SetDfuMembers(rightDfuDevice, rightDfuPlatform, rightDfuPlatformNotifyProperty, rightDfuPlatformCommandProperty);
                    }

                    logger.Trace($"{nameof(RebootHearingInstrumentsSimultaneouslyAsync)}: {side} | {nameof(DisconnectAndCleanup)}");
                    DisconnectAndCleanup();
                }

                throw exception;
            }
        }

        /// <summary>
        /// Both overloads turn a missing connection into FailedPostInstallationReboot.
        /// </summary>
        private void ThrowIfNotConnected(IBLEDevice device)
        {
            if (device.State != BLEDeviceState.Connected)
            {
                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedPostInstallationReboot);
            }
        }

        private void ThrowIfNotConnected(IHearingInstrument device)
        {
            if (device.State != HearingInstrumentState.Connected)
            {
                throw CreateFirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedPostInstallationReboot);
            }
        }

        /// <summary>
        /// Installs one side's DFU objects into the shared fields that WriteCommand,
        /// RebootHearingInstrument and DisconnectAndCleanup use.
        /// </summary>
        private void SetDfuMembers(IBLEDevice sideDfuDevice, IHIPlatform sideDfuPlatform, PlatformNotify sideDfuPlatformNotifyProperty, PlatformCommand sideDfuPlatformCommandProperty)
        {
            dfuDevice = sideDfuDevice;
            dfuPlatform = sideDfuPlatform;
            dfuPlatformNotifyProperty = sideDfuPlatformNotifyProperty;
            dfuPlatformCommandProperty = sideDfuPlatformCommandProperty;
        }

        #endregion Public methods
    }
}
