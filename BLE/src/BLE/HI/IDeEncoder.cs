/*
 * Internal contract for keyed encryption and decryption, with an optional debug hook.
 */
namespace BLE.HI
{
	interface IDeEncoder
	{
		IHIPlatformDebugHook DebugHook { get; set;}

		void SetKeys (byte[] decryptKey, byte[] encryptKey, bool resetCounters = true);
		byte[] Encrypt (byte[] data);
		byte[] Decrypt (byte[] data);

		byte[] GetAppBaseKey (int version, int index);
	}
}
