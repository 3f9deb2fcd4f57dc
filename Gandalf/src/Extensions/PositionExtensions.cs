/*
 * Converts a Xamarin.Essentials location into a geolocator Position, and maps null to null.
 */
using Plugin.Geofence;
using Plugin.Geolocator.Abstractions;

namespace Gandalf.Extensions
{
    static class PositionExtensions
    {
        public static Position ToPosition(this Xamarin.Essentials.Location location)
        {
            if (location == null)
            {
                return null;
            }
            // Missing accuracy, altitude, speed or course values become 0, so a 0 can also mean
            // the value was absent. Course is copied into Heading.
            return new Position
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Timestamp = location.Timestamp,
                Accuracy = location.Accuracy ?? default(double),
                Altitude = location.Altitude ?? default(double),
                Speed = location.Speed ?? default(double),
                Heading = location.Course ?? default(double),
            };
        }
    }
}
