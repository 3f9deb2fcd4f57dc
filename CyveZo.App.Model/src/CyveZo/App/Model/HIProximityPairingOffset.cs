/*
 * Slots for the remote control, the BTB and three streamers, numbered from zero.
 */
namespace CyveZo.App.Model
{
	public enum HIProximityPairingOffset
	{
		RemoteControl,
		BTB,
		StreamerA,
		StreamerB,
		StreamerC
	}
}
