/*
 * Which instruments a charging setup covers: none, one side, or both.
 */
namespace Model
{
	public enum ChargingConfiguration
	{
		None,
		Left,
		Right,
		Both
	}
}
