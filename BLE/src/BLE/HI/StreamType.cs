/*
 * Stream mix-in modes with explicit values, zero meaning no mix-in.
 */
namespace BLE.HI
{
	public enum StreamType
	{
		NoMixIn = 0,
		iPhoneMixIn = 1,
		BTBMixIn = 2
	}
}
