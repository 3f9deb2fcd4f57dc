// Stand-in for Plugin.Geolocator 4.x (not served): position updates of the phone.
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public double Accuracy { get; set; }

        public double Altitude { get; set; }

        public double Speed { get; set; }

        public double Heading { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public class ListenerSettings
    {
        public bool AllowBackgroundUpdates { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    /// <summary>
    /// A plain phone with GPS switched on but no fix: PositionChanged is raised, while listening,
    /// only for a position the host sets.
    /// </summary>
    public class GeolocatorImplementation : IGeolocator
    {
        public double DesiredAccuracy { get; set; }

        public bool IsListening { get; private set; }

        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => true;

        public event EventHandler<PositionEventArgs> PositionChanged;

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            IsListening = true;
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }

        public void SetPosition(Position position)
        {
            if (IsListening)
            {
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
            }
        }
    }

    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();
    }
}
