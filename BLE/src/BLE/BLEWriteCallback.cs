/*
 * Delegate for an asynchronous handler given a characteristic and written bytes.
 */
using System.Threading.Tasks;

namespace BLE
{
	public delegate Task BLEWriteCallback(BLECharacteristics characteristics, byte[] written);
}
