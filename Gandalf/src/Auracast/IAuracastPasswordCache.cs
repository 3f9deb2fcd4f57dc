/*
 * Caches a broadcast code per Bluetooth address, with insert-or-update, per-address invalidation
 * and lookup.
 */
namespace Gandalf.Auracast
{
	public interface IAuracastPasswordCache
	{
		void InsertOrUpdateCache(byte[] bluetoothAddress, byte[] broadcastCode);
		void InvalidateCache(byte[] bluetoothAddress);
		byte[] TryGetFromCache(byte[] bluetoothAddress);
	}
}
