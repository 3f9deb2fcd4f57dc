/*
 * Instrument kinds for the pairing-flow selection; NotSelected, being 0, is the default.
 */
using Gandalf.Managers.FlowNavigationManager;
using Model.Managers.Scanning;

namespace Gandalf.PairingFlow.ViewModels
{
    public enum PairingFlowHearingInstrumentType
    {
        NotSelected,
        RechargeableBehindTheEar,
        RechargeableInTheEar,
        Replaceable,
    }
}
