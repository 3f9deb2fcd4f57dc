/*
 * Each Mic value equals its base value ORed with AppMask, for example AppSession 0x04 | 0x08 gives
 * AppSessionMic 0x0c.
 */
namespace BLE.HI
{
	public enum HIPlatformConnectType
	{
		None = 0x00,
		AppDirectFirst = 0x01,
		AppDirectSecond = 0x02,
		AppPassCode = 0x03,
		AppSession = 0x04,
		AppDFU = 0x05,
		AppMask = 0x08,
		AppDirectFirstMic = 0x09,
		AppDirectSecondMic = 0x0a,
		AppPassCodeMic = 0x0b,
		AppSessionMic = 0x0c
	}
}
