// Stand-in for Xamarin.Essentials (served 1.8.1 throws on this platform): location of the phone.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best,
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }

        public TimeSpan Timeout { get; }
    }

    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public double? Accuracy { get; set; }

        public double? Altitude { get; set; }

        public double? Speed { get; set; }

        public double? Course { get; set; }
    }

    /// <summary>
    /// A plain phone has no fix (null) until the host sets one.
    /// </summary>
    public static class Geolocation
    {
        private static Location _fix;

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            return Task.FromResult(_fix);
        }

        public static void SetFix(Location fix)
        {
            _fix = fix;
        }
    }
}
