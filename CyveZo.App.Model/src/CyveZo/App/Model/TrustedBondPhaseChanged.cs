/*
 * Callback type that receives a ConnectionManagerTrustedBondPhase value and returns nothing.
 */
namespace CyveZo.App.Model
{
    public delegate void TrustedBondPhaseChanged(ConnectionManagerTrustedBondPhase trustedBondPhase);
}
