/*
 * Defines the event strings that drive RebootNeededStateMachine. Its transition guards compare the
 * incoming argument to these constants with ==, so each value must stay distinct and must match
 * exactly the string the callers fire.
 */
namespace Gandalf.ViewModels
{
    public class RebootNeededEventNames
    {
        public const string RebootCompleted = "RebootCompleted";

        public const string RebootCancelled = "RebootCancelled";

        public const string WaitingToStartCompleted = "WaitingToStartCompleted";

        public const string ScanningSucceeded = "ScanningSucceeded";

        public const string ScanningFailed = "ScanningFailed";

        public const string ReadyCheckSucceeded = "ReadyCheckSucceeded";

        public const string ReadyCheckCancelled = "ReadyCheckCancelled";

        public const string ReadyCheckFailed = "ReadyCheckFailed";

        public const string CancelConfirmed = "CancelConfirmed";

        public const string CancelAborted = "CancelAborted";
    }
}
