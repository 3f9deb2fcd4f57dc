/*
 * Holds a named location with coordinates and a timestamp, with value-style equality; a Place
 * counts as set once its timestamp differs from DateTimeOffset.MinValue.
 */
namespace CyveZo.App.Model
{
    using System;

    public class Place
    {
        /// <summary>
        /// Default() assigns an empty string here each time it runs; the field is null until then.
        /// </summary>
        public static string DefaultName;
        public static DateTimeOffset DefaultTimestamp = DateTimeOffset.MinValue;
        /// <summary>
        /// Captured once, when the type's static fields are initialized, and never refreshed.
        /// </summary>
        public static DateTimeOffset NowTimestamp = DateTimeOffset.Now;
        public const double DefaultLastKnownLocationLatitude = 0.0;
        public const double DefaultLastKnownLocationLongitude = 0.0;

        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        /// <summary>
        /// Default() uses MinValue, so a defaulted Place reports that it is not set.
        /// </summary>
        public bool IsSet => Timestamp != DateTimeOffset.MinValue;

        public Place(string name, double latitude, double longitude, DateTimeOffset timestamp)
        {
            Name = name;
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = timestamp;
        }

        public static Place Default()
        {
            DefaultName = string.Empty;
            return new Place(DefaultName, DefaultLastKnownLocationLatitude, DefaultLastKnownLocationLongitude, DefaultTimestamp);
        }

        public override string ToString()
        {
            return $"(Name={Name}, Latitude={Latitude}, Longitude={Longitude}, Timestamp={Timestamp})";
        }

        public bool Equals(Place other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            // Null and objects that are not a Place are unequal.
            return obj is Place && this == (Place)obj;
        }
        
        public static bool operator ==(Place x, Place y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;
            // A difference below double.Epsilon can only be zero, so the coordinates must match
            // exactly; names compare as strings with ==.
            return x.Name == y.Name && Math.Abs(x.Latitude - y.Latitude) < double.Epsilon && Math.Abs(x.Longitude - y.Longitude) < double.Epsilon && x.Timestamp == y.Timestamp;
        }

        public static bool operator !=(Place x, Place y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Hashes the same four fields that == compares.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name, Latitude, Longitude, Timestamp).GetHashCode();
        }
    }
}
