/*
 * Plain data for a circular region: an ID, an integer radius and a center.
 */
namespace Gandalf.Location
{
	public class Region
	{
		public string ID;
		public int Radius;
		public LocationCoordinate Center;
	}
}
