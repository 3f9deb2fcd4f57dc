/*
 * Lists start and result messages for saving, and start, progress and result messages for
 * calibration.
 */
namespace Gandalf.OpenTok.SignalProtocol
{
    public enum ActionInfoType
    {
        SaveStarted,
        SaveSucceeded,
        SaveFailed,
        CalibrationStarted,
        CalibrationInProgress,
        CalibrationSucceeded,
        CalibrationFailed,
    }
}
