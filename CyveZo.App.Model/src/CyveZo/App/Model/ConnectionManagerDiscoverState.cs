/*
 * Phases the discovery process moves through, ending in Idle.
 */
namespace CyveZo.App.Model
{
	public enum ConnectionManagerDiscoverState
	{
		Undecided,
		Initialising,
		DiscoverKnownHIs,
		DiscoverUnknownHIs,
		Idle
	}
}
