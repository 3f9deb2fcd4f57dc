// Stand-in for Mono.Android (not served): Android.Locations.Location, a place on earth at a time.
namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// The great-circle distance in metres, on a sphere of the earth's mean radius.
        /// </summary>
        public float DistanceTo(Location dest)
        {
            const double EarthRadius = 6371008.8;
            double ToRadians(double degrees) => degrees * System.Math.PI / 180.0;
            var dLat = ToRadians(dest.Latitude - Latitude);
            var dLon = ToRadians(dest.Longitude - Longitude);
            var a = System.Math.Pow(System.Math.Sin(dLat / 2), 2)
                + System.Math.Cos(ToRadians(Latitude)) * System.Math.Cos(ToRadians(dest.Latitude)) * System.Math.Pow(System.Math.Sin(dLon / 2), 2);
            return (float)(2 * EarthRadius * System.Math.Asin(System.Math.Min(1, System.Math.Sqrt(a))));
        }
    }
}
