/*
 * How a trusted bond is created; three aliases rename Passcode, Boot and DFU.
 */
namespace BLE.HI
{
	public enum HIPlatformTrustedBondMethod
	{
		None,
		Boot,
		Passcode,
		DFU,
		WithPasscode = Passcode,
		WithoutPasscode = Boot,
		CreateForDFU = DFU
	}
}
