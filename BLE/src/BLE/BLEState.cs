/*
 * Adapter states; all the aliases map onto Unknown, Off or On.
 */
namespace BLE
{
	public enum BLEState
	{
		Unknown,
		Off,
		On,
		Unauthorized,
		ON = On,
		OFF = Off,
		NotDetermined = Unknown,
		PoweredOn = On,
		Ready = On,
		TurnedOn = On,
		POWERED_ON = On
	}
}
