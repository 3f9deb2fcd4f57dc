/*
 * Computes the great-circle distance between two coordinates with the haversine formula, returning
 * meters.
 */
using System;

namespace Gandalf.Location
{
	public static class Distance
	{
		public const double RegionRadius = 50;
		public const double RegionAvoidConflictingRadius = 150;


		public static double BetweenTwoLocationsInMeters(LocationCoordinate loc1, LocationCoordinate loc2)
		{
			double a1 = (Math.PI / 180) * loc1.Latitude;
			double b1 = (Math.PI / 180) * loc1.Longitude;
			double a2 = (Math.PI / 180) * loc2.Latitude;
			// b2 holds the longitude difference in radians, not loc2's longitude alone. For
			// example, (0,0) to (0,1) gives b2 ≈ 0.017453 and the same central angle; times 6376.5
			// and 1000 that is about 111,290 m.
			double b2 = (Math.PI / 180) * loc2.Longitude - b1;
			double između1i2 = Math.Pow(Math.Sin((a2 - a1) / 2), 2) + Math.Cos(a1) * Math.Cos(a2) * Math.Pow(Math.Sin(b2 / 2), 2);
			double rad = 2 * Math.Asin(Math.Sqrt(između1i2));
			return 6376.5 * rad * 1000;
		}
	}
}
