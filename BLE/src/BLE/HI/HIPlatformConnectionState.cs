/*
 * Connection stages of a platform, from disconnected through bonding to trusted.
 */
namespace BLE.HI
{
	public enum HIPlatformConnectionState
	{
		Disconnected,
		Connecting,
		NotTrustedConnected,
		StartingTrustedBond,
		WaitingForBoot,
		WaitingForPasscode,
		WaitingForDFUBond,
		TrustedConnected,
		Connected = NotTrustedConnected,
		Ready = TrustedConnected,
		TrustedBondEstablished = TrustedConnected,
		/// <summary>
		/// This follows the alias TrustedBondEstablished, which is 7, so numbering resumes at 8 and
		/// does not collide.
		/// </summary>
		Disconnecting,
		Discovering,
		HIIDRead,
		TrustedBondStarted,
		TrustedBondCreated
	}



}
