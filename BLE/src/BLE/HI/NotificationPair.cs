/*
 * Plain holder pairing a name and a handle with a byte value.
 */
namespace BLE.HI
{
	internal class NotificationPair
	{
		public string Name { get; set; }
		public int Handle { get; set; }
		public byte[] Value { get; set; }
	}
}
