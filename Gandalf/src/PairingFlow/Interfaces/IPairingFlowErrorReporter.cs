using Gandalf.PairingFlow.ErrorDetection;
using System;
using System.Threading.Tasks;

namespace Gandalf.PairingFlow.Interfaces
{
    /// <summary>
    /// Interface for the error reporter that provides a way for reporting errors
    /// when using the pairing flow.
    /// </summary>
    public interface IPairingFlowErrorReporter
    {
        /// <summary>
        /// Carries the error value; OK means the check passed.
        /// </summary>
        event EventHandler<PairingFlowErrorEnum> OnError;
        event EventHandler ErrorCleared;

        void RaiseError(PairingFlowErrorEnum error);
        void RaiseErrorCleared();
        /// <summary>
        /// Runs the checks and returns the first error found, or OK.
        /// </summary>
        Task<PairingFlowErrorEnum> PerformErrorCheckAsync();
    }
}
