/*
 * Progress callback for reading, reporting completed and total counts.
 */
namespace BLE.HI
{
	public delegate void HIProgressReading (IHIPlatform platform, int completed, int total);
}
