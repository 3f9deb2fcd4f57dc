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
    /// for each position the host sets, and, when listening starts, for the last one it set.
    /// </summary>
    public class GeolocatorImplementation : IGeolocator
    {
        private Position _last;

        public double DesiredAccuracy { get; set; }

        public bool IsListening { get; private set; }

        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => true;

        public event EventHandler<PositionEventArgs> PositionChanged;

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            IsListening = true;
            if (_last != null)
            {
                ReportLast();
            }

            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }

        /// <summary>
        /// The listener's first update, once the caller's thread has done what it was doing.
        /// </summary>
        private async void ReportLast()
        {
            await Task.Yield();
            if (IsListening)
            {
                PositionChanged?.Invoke(this, new PositionEventArgs(_last));
            }
        }

        public void SetPosition(Position position)
        {
            _last = position;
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
