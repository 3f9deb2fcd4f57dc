/*
 * Names the platforms whose GATT server description GetDescription can fetch.
 */
namespace CyveZo.App.HI.GATT
{
	public enum GATTDescriptionPlatform
	{
		/// <summary>
		/// Values are implicit: Palpatine4 is 0, each later member one more.
		/// </summary>
		Palpatine4,
		Palpatine5,
		Palpatine6,
		Palpatine6DFU,
		Dooku1,
		Dooku2,
		Dooku3,
		Dooku3_1,
		Mystique1,
		NonGN,
	}
}
