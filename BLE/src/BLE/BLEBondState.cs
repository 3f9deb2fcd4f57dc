/*
 * Bond states of a device; NotBonded aliases Unbounded and NoBonding aliases Unknown.
 */
namespace BLE
{
	public enum BLEBondState
	{
		Unbounded,
		Bonding,
		Bonded,
		Unavailable,
		Unknown,
		NotBonded = Unbounded,
		NoBonding = Unknown
	}
}
