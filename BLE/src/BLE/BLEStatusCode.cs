/*
 * Outcome of a characteristic operation; Success aliases SUCCESS, value zero.
 */
namespace BLE
{
	public enum BLEStatusCode
	{
		SUCCESS,
		FAILED,
		DISCARDED,
		Success = SUCCESS
	}
}
