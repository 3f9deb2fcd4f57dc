using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using System;
using System.Threading.Tasks;

namespace Model {
    /// <summary>
    /// Progress values run from ProgressMin to ProgressMax, that is from 0.0 to 1.0.
    /// </summary>
    public static class FirmwareUpdateGlobals {
        public const double ProgressMin = 0.0D;
        public const double ProgressMax = 1.0D;
    }
    public delegate void FirmwareUpdateManagerStateChanged(FirmwareUpdateManagerState firmwareUpdateManagerState);
    public delegate void FirmwareUpdateRecoveryRequired(FirmwareUpdateRecoveryInfo firmwareUpdateRecoveryInfo);
    public delegate void FirmwareUpdateProgressChanged(FirmwareUpdateProgress firmwareUpdateProgress);

    /// <summary>
    /// NotIdle while an update is running; Ok or one of the Failed values once it ends.
    /// </summary>
    public enum FirmwareUpdateManagerFirmwareUpdateIdleStatus {
        NotIdle,
        FailedWrongArgument,
        FailedInvalidOperation,
        FailedInvalidState,
        FailedWrongRFUPackage,
        FailedBluetoothOff,
        FailedHINotFoundInDFUMode,
        FailedHIDisconnected,
        FailedTrustedBondEstablishment,
        FailedCertificateError,
        FailedChunkError,
        FailedUpdateCompleteError,
        FailedRebootError,
        FailedUnexpectedError,
        FailedTimeout,
        /// <summary>
        /// Ok does not come last, so the numeric order says nothing about success.
        /// </summary>
        Ok,
        FailedPostInstallationReboot,
        InvalidCryptographyStatus,
        LowBattery,
        UserCancelled,
        BluetoothDisabled = FailedBluetoothOff,
        InvalidCertificate = FailedCertificateError,
        PairingFailed = FailedTrustedBondEstablishment
    }

    /// <summary>
    /// Phases in the order an update goes through them; Idle when nothing is running.
    /// </summary>
    public enum FirmwareUpdateManagerFirmwareUpdatePhase {
        Idle,
        Initialising,
        SwitchingToDFUMode,
        WritingCertificate,
        WritingChunks,
        CompletingUpdate,
        SwitchingToNormalMode,
        PostInstallationReboot,
        Finalizing = CompletingUpdate,
        NoFirmwareUpdate = Idle,
        PreparingForWrite = Initialising,
        Writing = WritingChunks
    }

    public enum FirmwareUpdateManagerHIMode {
        HIFoundInDFUMode,
        HIFoundInNormalMode,
        HINotFound,
        Unknown,
        FIRMWARE_UPDATE_MODE_JB7143_RESET_REQUIRED = HIFoundInDFUMode,
        FIRMWARE_UPDATE_MODE_NORMAL = HIFoundInNormalMode,
        InFirmwareUpdate = HIFoundInDFUMode,
        Normal = HIFoundInNormalMode,
        NotFound = HINotFound
    }

    /// <summary>
    /// AwaitingRecovery means an earlier update stopped before it finished and must be recovered or
    /// cancelled first.
    /// </summary>
    public enum FirmwareUpdateManagerState {
        Initialising,
        AwaitingRecovery,
        Idle,
        ApplyingFirmwareUpdate
    }

    /// <summary>
    /// Applies firmware to one instrument identified by its HIID and recovers updates that stopped
    /// midway.
    /// </summary>
    public interface IFirmwareUpdateManager {
        event FirmwareUpdateManagerStateChanged FirmwareUpdateManagerStateChanged;
        event FirmwareUpdateRecoveryRequired FirmwareUpdateRecoveryRequired;
        event FirmwareUpdateProgressChanged FirmwareUpdateProgressChanged;

        /// <summary>
        /// Current state of the update manager.
        /// </summary>
        FirmwareUpdateManagerState FirmwareUpdateManagerState { get; }

        /// <summary>
        /// Current progress of the update manager, reflects the firmware update state..
        /// </summary>
        FirmwareUpdateProgress FirmwareUpdateProgress { get; }

        /// <summary>
        /// Current status on the firmware update state, e.g. for informing the user.
        /// </summary>
        FirmwareUpdateManagerFirmwareUpdateIdleStatus FirmwareUpdateIdleStatus { get; }

        /// <summary>
        /// When started, an update failed before completion, this contains the necessary recovery information.
        /// </summary>
        /// <returns>
        /// FirmwareUpdateRecoveryInfo if state is Idle, and an update has failed before completion, otherwise null.
        /// </returns>
        FirmwareUpdateRecoveryInfo? GetFirmwareUpdateRecoveryInfo();

        /// <summary>
        /// Check which state recovery HI is in.
        /// </summary>
        /// <param name="awaitConnectedStateInNormalMode">Default true, if true will await a connected state in normal mode, instead overshooting with a 'not-found-state'</param>
        /// <returns>
        /// Task with result type FirmwareUpdateManagerHIMode.
        /// </returns>
        Task<FirmwareUpdateManagerHIMode> GetFirmwareUpdateRecoveryHIModeAsync(bool awaitConnectedStateInNormalMode = true);

        /// <summary>
        /// Check which state hiid is in and confirm if action is possible for recovery.
        /// </summary>
        /// <param name="hiid">The HIID needed for discovery and matching firmware update data.</param>
        /// <param name="awaitConnectedStateInNormalMode">Default true, if true will await a connected state in normal mode, instead overshooting with a 'not-found-state'</param>
        /// <returns>
        /// Task with result type FirmwareUpdateManagerHIMode.
        /// </returns>
        Task<FirmwareUpdateManagerHIMode> GetFirmwareUpdateHIModeAsync(byte[] hiid, bool awaitConnectedStateInNormalMode = true);

        /// <summary>
        /// Request cancellation of update recovery.
        /// </summary>
        void CancelFirmwareUpdateRecovery();

        /// <summary>
        /// Apply the firmware update.
        /// </summary>
        /// <param name="hiid">The HIID needed for discovery and matching firmware update data.</param>
        /// <param name="firmwareUpdateData">The firmware update data, discoveryhiid must match the hiid param.</param>
        /// <param name="progressObserver">Optional progress observer, if supplied it will be notified of progress changes.</param>
        /// <returns>
        /// Task with no result.
        /// </returns>
        Task ApplyFirmwareUpdateAsync(byte[] hiid, FirmwareUpdateData firmwareUpdateData, IProgress<FirmwareUpdateProgress> progressObserver = null);

        /// <summary>
        /// Check for ongoing firmware update.
        /// </summary>
        bool OngoingFirmwareUpdate();

        /// <summary>
        /// Verifies that the provided HearingInstrument and FirmwareUpdateData can start a firmware update.
        /// </summary>
        /// <param name="hearingInstrument">The haringinstrument that needs to be firmware updated.</param>
        /// <param name="firmwareUpdateData">The FirmwareUpdateData that will be used to update to the haringinstrument.</param>
        Exception CanApplyFirmwareUpdate(IHearingInstrument hearingInstrument, FirmwareUpdateData firmwareUpdateData);

        /// <summary>
        /// Reboot all HIs in parallel
        /// </summary>
        Task RebootHearingInstrumentsSimultaneouslyAsync();
    }
}
