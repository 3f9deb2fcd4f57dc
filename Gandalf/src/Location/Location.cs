/*
 * Plain coordinate and timestamped location data, with a shared Empty location at zero
 * coordinates.
 */
using System;

namespace Gandalf.Location
{
	public class LocationCoordinate
	{
		public double Longitude { get; set; }

		public double Latitude { get; set; }
	}

	public class Location
	{
		public LocationCoordinate Coordinate { get; set; }

		public DateTime TimeStamp { get; set; }

		public double Accuracy { get; set; }

		/// <summary>
		/// Empty is one shared instance with settable properties, so changing it changes it for
		/// every reader.
		/// </summary>
		public static readonly Location Empty = new Location() { Accuracy = 0, Coordinate = new LocationCoordinate() { Latitude = 0, Longitude = 0 }, TimeStamp = DateTime.MinValue };
	}
}
