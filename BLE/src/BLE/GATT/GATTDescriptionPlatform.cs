/*
 * Selects which stored GATT server description IGATTDescriptionManager should return.
 */
namespace BLE.GATT
{
	public enum GATTDescriptionPlatform
	{
		Palpatine4,
		Palpatine5,
		Palpatine6,
		Palpatine6DFU,
		Dooku1,
		Dooku2,
		NonGN,
		NativePtD,
		NativeStream,
	}
}
