/*
 * Delegate for an asynchronous read that produces a characteristic's bytes.
 */
using System.Threading.Tasks;

namespace BLE
{
	public delegate Task<byte[]> BLEReadCallback(BLECharacteristics characteristics);
}
