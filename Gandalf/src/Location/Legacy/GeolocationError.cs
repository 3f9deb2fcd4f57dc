/*
 * The two ways a legacy position request can fail.
 */
namespace Gandalf.Location.Legacy
{
	public enum GeolocationError
	{
		PositionUnavailable, Unauthorized
	}
}
