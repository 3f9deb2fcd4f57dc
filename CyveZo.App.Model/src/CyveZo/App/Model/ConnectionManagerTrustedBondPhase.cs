/*
 * Steps of a trusted bond, from connecting through booting to a trusted connection.
 */
namespace CyveZo.App.Model
{
	public enum ConnectionManagerTrustedBondPhase
	{
		None,
		Connecting,
		NotTrustedConnected,
		StartingTrustedBond,
		WaitingForBoot,
		BootingDisconnected,
		BootingNotTrustedConnected,
		TrustedConnected
	}
}
