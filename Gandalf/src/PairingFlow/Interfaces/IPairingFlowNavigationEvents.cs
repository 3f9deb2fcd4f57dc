/*
 * Pairs each pairing-flow navigation event with a Raise method, so screens can report user steps
 * without knowing who listens. Only UserDidSelectHearingInstrumentType carries data, namely the
 * chosen PairingFlowHearingInstrumentType.
 */
using System;

using Gandalf.Classes;
using Gandalf.PairingFlow.ViewModels;

namespace Gandalf.PairingFlow.Interfaces
{
	public interface IPairingFlowNavigationEvents
	{
        /// <summary>
        /// The Raise methods let any holder of this interface fire an event, which C# otherwise
        /// allows only inside the declaring type.
        /// </summary>
        event EventHandler PairingCompleted;
        void RaisePairingCompleted();

        event EventHandler UserDidSelectHearingAidsFromScanResult;
        void RaiseUserDidSelectHearingAidsFromScanResult();

        event EventHandler UserRequestedExitPairingFlow;
        void RaiseUserRequestedExitPairingFlow();

        event EventHandler UserTappedContinueToPairingCompleted;
        void RaiseUserTappedContinueToPairingCompleted();

        event EventHandler UserTappedContinueToUseHearingAidsPairedInMFiSettings;
        void RaiseUserTappedContinueToUseHearingAidsPairedInMFiSettings();

        event EventHandler UserTappedContinueToCreateTrustedBond;
        void RaiseUserTappedContinueToCreateTrustedBond();

        /// <summary>
        /// NotSelected is also a member of the payload enum, so handlers cannot assume a real
        /// instrument kind was chosen.
        /// </summary>
        event EventHandler<PairingFlowHearingInstrumentType> UserDidSelectHearingInstrumentType;
        void RaiseUserDidSelectHearingInstrumentType(PairingFlowHearingInstrumentType hearingInstrumentType);

        event EventHandler UserTappedContinueToRestartHearingInstrumentsStep1;
        void RaiseUserTappedContinueToRestartHearingInstrumentsStep1();

        event EventHandler UserTappedContinueToRestartHearingInstrumentsStep2;
        void RaiseUserTappedContinueToRestartHearingInstrumentsStep2();
        event EventHandler UserTappedGoToDemoMode;
        void RaiseUserTappedGoToDemoMode();
	}
}
