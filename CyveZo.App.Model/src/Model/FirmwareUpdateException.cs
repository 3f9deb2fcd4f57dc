using System;

namespace Model
{
    /// <summary>
    /// A firmware update that stopped: why, how far it got, and whether the instrument was already
    /// changed so that it must be brought back by a recovery.
    /// </summary>
    public class FirmwareUpdateException : Exception
    {
        public FirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus idleStatus, FirmwareUpdateProgress progress, bool rollbackRequired)
            : base($"Firmware update failed with {idleStatus} at {progress}")
        {
            IdleStatus = idleStatus;
            FailedWithProgress = progress;
            RollbackRequired = rollbackRequired;
        }

        public FirmwareUpdateManagerFirmwareUpdateIdleStatus IdleStatus { get; }

        public FirmwareUpdateProgress FailedWithProgress { get; }

        public bool RollbackRequired { get; }
    }
}
