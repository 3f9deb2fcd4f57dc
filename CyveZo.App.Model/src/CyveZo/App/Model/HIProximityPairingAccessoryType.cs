/*
 * Accessory types for proximity pairing; the values jump to 8 and 12, which leaves 7, 10 and 11
 * unused.
 */
namespace CyveZo.App.Model
{
	public enum HIProximityPairingAccessoryType
	{
		NoAccessory,
		SASType1,
		SpouseMicType1,
		SASType2,
		SpouseMicType2,
        SpouseMicProType2,
        SpouseMicMicroType2,
		BTBType1 = 8,
		BTBType2,
		RCType1 = 12,
		RCType2
	}
}
