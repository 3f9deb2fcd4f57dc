/*
 * Connection lifecycle of a hearing instrument, from NotUsed through Paired and Connecting to
 * Connected.
 */
namespace CyveZo.App.Model
{
	public enum HearingInstrumentState
	{
		NotUsed,
		Paired,
		Connecting,
		Connected
	}
}
