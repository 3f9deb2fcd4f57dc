/*
 * Kinds of device interface a platform reports; Torment aliases Dooku3_1, so both names share one
 * value.
 */
namespace BLE.HI
{
	public enum HIInterfaceType
	{
		ThirdParty,
		Palpatine4,
		Palpatine5,
		DFU,
		Palpatine6,
		Dooku1,
		Dooku2,
		NativePtD,
		NativeStream,
		Hassium1_0,
		Dooku3_1,
		Bridge,
		NotDefined,
		Palpatine6EmuLegacy,
		Dooku3,
		Dooku3Padmé,
		CrossoverV3,
		GnWireless,
		AmbKit3Battery,
		IPHone,
		Torment = Dooku3_1
	}
}
