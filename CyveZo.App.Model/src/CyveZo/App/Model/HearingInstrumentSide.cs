/*
 * Side of a single hearing instrument; Left is the default value.
 */
namespace CyveZo.App.Model
{
	public enum HearingInstrumentSide
	{
		Left,
		Right
	}
}
