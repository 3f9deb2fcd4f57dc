/*
 * Unit for a text size: pixels or device-independent points.
 */
namespace Gandalf
{
	public enum TextSizeUnit
	{
		Pixel,
		DeviceIndependentPoints
	}
}
