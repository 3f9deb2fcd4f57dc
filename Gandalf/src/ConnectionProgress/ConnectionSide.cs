/*
 * Names the left or right side of a connection.
 */
namespace Gandalf.ConnectionProgress
{
	public enum ConnectionSide
	{
		Left,
		Right
	}
}
