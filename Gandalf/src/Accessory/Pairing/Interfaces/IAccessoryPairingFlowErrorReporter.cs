/*
 * Contract for pairing flow error reporting: PerformErrorCheckAsync returns one
 * AccessoryPairingFlowError, RaiseError and RaiseErrorCleared fire OnError and ErrorCleared, and
 * ErrorFlags holds the combined flag state.
 */
namespace Gandalf.Accessory.Pairing.Interfaces
{
	using Gandalf.Accessory.Pairing.ErrorDetection;
	using System;
	using System.Threading.Tasks;

	public interface IAccessoryPairingFlowErrorReporter
	{
		AccessoryPairingFlowErrorReporterFlags ErrorFlags { get; set; }

		event EventHandler<AccessoryPairingFlowError> OnError;
		event EventHandler ErrorCleared;

		void RaiseError(AccessoryPairingFlowError error);
        void RaiseErrorCleared();

		Task<AccessoryPairingFlowError> PerformErrorCheckAsync();
		void DisposeReporter();
	}
}
