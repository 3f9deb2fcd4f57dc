using CyveZo.App.Common.Logging;
using CyveZo.App.Model.FirmwareUpdate;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

#region Friend Assemlies

[assembly: InternalsVisibleTo("CyveZo.App.Model.UnitTests")]
[assembly: InternalsVisibleTo("CyveZo.App.Model.FirmwareUpdate.UnitTests")]
[assembly: InternalsVisibleTo("CyveZo.App.ViewModel.FirmwareUpdate.UnitTests")]

#endregion Friend Assemlies

namespace CyveZo.App.Model.FirmwareUpdate
{
    /// <summary>
    /// The lifecycle of the manager as a whole, separate from the phase of a single update.
    /// </summary>
    public enum FirmwareUpdateManagerState
    {
        Initialising, AwaitingRecovery, Idle, ApplyingFirmwareUpdate
    }

    /// <summary>
    /// The order of the members follows the sequence of an update. Phase values are also stored as
    /// JSON in progress snapshots, so adding or reordering members can change what stored data
    /// means.
    /// </summary>
    public enum FirmwareUpdateManagerFirmwareUpdatePhase
    {
        Idle,
        Initialising,
        SwitchingToDFUMode,
        WritingCertificate,
        WritingChunks,
        CompletingUpdate,
        SwitchingToNormalMode,
        PostInstallationReboot
    }

    public enum FirmwareUpdateManagerHIMode
    {
        // Hearing Instrument is in DFU mode
        HIFoundInDFUMode,

        // Hearing Instrument is in Normal mode
        HIFoundInNormalMode,

        // Search for hearing instrument did not find existing hearing instrument
        HINotFound,

        // Hearing Instrument not ready - needs to be verified after delay
        HIStillInConnectingMode
    }

    /// <summary>
    /// Why the manager is idle. NotIdle means an update is still running, Ok means the last update
    /// succeeded, and every other value names a failure.
    /// </summary>
    public enum FirmwareUpdateManagerFirmwareUpdateIdleStatus
    {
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
        Ok,
        FailedPostInstallationReboot
    }

    /// <summary>
    /// Limits of the progress fraction. The helper clamps every value into this range.
    /// </summary>
    public static class FirmwareUpdateGlobals
    {
        public const double ProgressMin = 0;
        public const double ProgressMax = 1;
    }

    public delegate void FirmwareUpdateProgressChanged(FirmwareUpdateProgress firmwareUpdateProgress);

    public delegate void FirmwareUpdateRecoveryRequired(FirmwareUpdateRecoveryInfo firmwareUpdateRecoveryInfo);

    public delegate void FirmwareUpdateManagerStateChanged(FirmwareUpdateManagerState firmwareUpdateManagerState);

    public interface IFirmwareUpdateManager
    {
        /// <summary>
        /// Delegate raised when there are state change will tell us whether we are in the process of initialising or if we are in idle or applying firmware update
        /// </summary>
        event FirmwareUpdateManagerStateChanged FirmwareUpdateManagerStateChanged;

        /// <summary>
        /// Event raised when there is a firmware update recover
        /// </summary>
        event FirmwareUpdateRecoveryRequired FirmwareUpdateRecoveryRequired;

        /// <summary>
        /// Event raised when the firmware update has progress
        /// </summary>
        event FirmwareUpdateProgressChanged FirmwareUpdateProgressChanged;

        /// <summary>
        /// Event raised when a firmware update finishes.
        /// </summary>
        event EventHandler FirmwareUpdateCompleted;

        /// <summary>
        /// The state of the firmware update manager
        /// </summary>
        FirmwareUpdateManagerState FirmwareUpdateManagerState { get; }

        /// <summary>
        /// The progress of the firmware update
        /// </summary>
        FirmwareUpdateProgress FirmwareUpdateProgress { get; }

        /// <summary>
        /// The reason of the firmware update manager being idle
        /// </summary>
        FirmwareUpdateManagerFirmwareUpdateIdleStatus FirmwareUpdateIdleStatus { get; }

        /// <summary>
        /// Prepares the firmware update manager, setup internal states and check state of recovery info
        /// </summary>
        void SetupRecoveryInfoState();

        /// <summary>
        /// Returns the FirmwareUpdateRecoveryInfo if there was a FirmwareUpdateRecoveryInfo prepairing firmware recovery
        /// </summary>
        FirmwareUpdateRecoveryInfo? GetFirmwareUpdateRecoveryInfo();

        /// <summary>
        /// Will get the mode for a Hearing Instrument given the FirmwareUpdateRecoveryHIInfo
        /// Should be used during recovery process
        /// </summary>
        /// <param name="awaitConnectedStateInNormalMode">Whether to keep scanning for the HI if in Connecting mode</param>
        /// <returns>Returns an awaitable task with the mode the HI is in</returns>
        Task<FirmwareUpdateManagerHIMode> GetFirmwareUpdateRecoveryHIModeAsync(bool awaitConnectedStateInNormalMode = true);

        /// <summary>
        /// Will get the mode for a Hearing Instrument given the HIID
        /// In need of more than 12 seconds to boot before it can be found in normal or DFU mode. Otherwise it will be in "HIStillInConnectingMode" mode.
        /// </summary>
        /// <param name="hiid">Hearing instrument id</param>
        /// <param name="awaitConnectedStateInNormalMode">Whether to keep scanning for the HI if in Connecting mode</param>
        /// <param name="cancellationToken"> token that can be used by other objects or threads to receive notice of cancellation</param>
        /// <returns>Returns an awaitable task with the mode the HI is in</returns>
        Task<FirmwareUpdateManagerHIMode> GetFirmwareUpdateHIModeAsync(byte[] hiid, bool awaitConnectedStateInNormalMode = true, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Cancel Firmware Update recovery, clears the recovery info state
        /// </summary>
        void CancelFirmwareUpdateRecovery();

        /// <summary>
        /// Apply a firmware update. Requires the Hearing Instrument to be in normal mode. The update process will first record recovery information.
        /// After that data will be written over bluetooth. At this point the firmware should not be interupted if the process is to comlete successfully. The HI will
        ///  reboot and give the update if the process completes successfully otherwise it will reject the firmware and start in its current mode. Note: The backup firmware will not be effected by the update.
        /// </summary>
        Task ApplyFirmwareUpdateAsync(byte[] hiid, FirmwareUpdateData firmwareUpdateData, IProgress<FirmwareUpdateProgress> progressObserver = null, CancellationToken hiModeCancellationToken = default(CancellationToken));

        // Is a firmware update being performed
        bool OngoingFirmwareUpdate();

        /// <summary>
        /// Checks whether an update can be applied. It returns the reason it cannot as an
        /// exception, and the caller decides whether to throw it.
        /// </summary>
        Exception CanApplyFirmwareUpdate(IHearingInstrument hearingInstrument, FirmwareUpdateData firmwareUpdateData);

        /// <summary>
        /// Reboots the hearing instruments at the same time.
        /// </summary>
        Task RebootHearingInstrumentsSimultaneouslyAsync();
    }
}
