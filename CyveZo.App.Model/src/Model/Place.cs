/*
 * Holds a named location with coordinates and a timestamp, with value equality over all four
 * fields and a matching hash. Default yields an empty name at latitude and longitude 0 with the
 * minimum timestamp.
 */
using System;

namespace Model
{
    public class Place
    {
        #region Properties

        public string Name { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public Place(string name, double latitude, double longitude, DateTimeOffset timestamp)
        {
            Name        = name;
            Latitude    = latitude;
            Longitude   = longitude;
            Timestamp   = timestamp;
        }

        public static Place Default()
        {
            // Default also resets the shared DefaultName field to empty each time it runs.
            DefaultName = string.Empty;

            return new Place(DefaultName, DefaultLastKnownLocationLatitude,  DefaultLastKnownLocationLongitude, DefaultTimestamp);
        }

        public static string DefaultName;
        public static DateTimeOffset DefaultTimestamp = DateTimeOffset.MinValue;
        /// <summary>
        /// Evaluated once when the type is first initialized, not on each read.
        /// </summary>
        public static DateTimeOffset NowTimestamp = DateTimeOffset.Now;
        public const double DefaultLastKnownLocationLatitude  = 0d;
        public const double DefaultLastKnownLocationLongitude = 0d;

        public override string ToString()
        {
            return string.Format("(Name={0}, Latitude={1}, Longitude={2}, Timestamp={3})", Name, Latitude, Longitude, Timestamp);
        }

        public bool Equals(Place other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return (obj is Place) && ((this == (Place)obj));
        }

        public static bool operator==(Place x, Place y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;
            // Names compare ordinally; a coordinate difference below Double.Epsilon, the smallest
            // positive double, can only be zero, so coordinates must match exactly and a NaN
            // coordinate never matches another instance; timestamps compare as instants, so equal
            // moments with different offsets are equal.
            return
                x.Name == y.Name &&
                Math.Abs(x.Latitude - y.Latitude) < Double.Epsilon &&
                Math.Abs(x.Longitude - y.Longitude) < Double.Epsilon &&
                x.Timestamp == y.Timestamp;
        }

        public static bool operator!=(Place x, Place y)
        {
            return !(x == y);
        }

        public override int GetHashCode()
        {
            // Hashing the same four fields through an anonymous type keeps equal places on equal
            // hashes.
            return new { Name, Latitude, Longitude, Timestamp }.GetHashCode();
        }

     #endregion
    }
}
