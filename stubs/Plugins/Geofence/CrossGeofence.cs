// Stand-in for Plugin.Geofence 1.x (not served): monitoring of circular regions.
using System;
using System.Collections.Generic;
using Plugin.Geofence.Abstractions;

namespace Plugin.Geofence.Abstractions
{
    public enum GeofencePriority
    {
        BalancedPower,
        HighAccuracy,
    }

    public enum GeofenceTransition
    {
        Entered,
        Exited,
        Unknown,
    }

    public class GeofenceLocation
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class GeofenceResult
    {
        public string RegionId { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public GeofenceTransition Transition { get; set; }
    }

    public class GeofenceCircularRegion
    {
        /// <summary>
        /// The stay, persistence and per-transition notification arguments are dropped here, unlike
        /// the plugin's region, which keeps them; the stub's transitions have no stay state, so
        /// none is ever reported.
        /// </summary>
        public GeofenceCircularRegion(string id, double centerLatitude, double centerLongitude, double radius,
            bool notifyOnEntry, bool notifyOnExit, bool notifyOnStay, bool showNotification, bool persistent,
            bool showEntryNotification, bool showExitNotification, bool showStayNotification)
        {
            Id = id;
            Latitude = centerLatitude;
            Longitude = centerLongitude;
            Radius = radius;
            NotifyOnEntry = notifyOnEntry;
            NotifyOnExit = notifyOnExit;
            ShowNotification = showNotification;
        }

        public string Id { get; set; }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>Metres.</summary>
        public double Radius { get; }

        public bool NotifyOnEntry { get; }

        public bool NotifyOnExit { get; }

        public bool ShowNotification { get; set; }

        public string NotificationEntryMessage { get; set; }
    }

    public interface IGeofenceListener
    {
        void OnMonitoringStarted(string identifier);
        void OnMonitoringStopped();
        void OnMonitoringStopped(string identifier);
        void OnRegionStateChanged(GeofenceResult result);
        void OnError(string error);
        void OnLocationChanged(GeofenceLocation location);
        void OnAppStarted();
    }

    public interface IGeofence
    {
        IReadOnlyDictionary<string, GeofenceCircularRegion> Regions { get; }
        bool IsMonitoring { get; }
        GeofenceLocation LastKnownLocation { get; }
        void StartMonitoring(GeofenceCircularRegion region);
        void StartMonitoring(IList<GeofenceCircularRegion> regions);
        void StopMonitoring(string regionIdentifier);
        void StopMonitoringAllRegions();
        void IsLocationEnabled(Action<bool> returnAction);
    }
}

namespace Plugin.Geofence
{
    /// <summary>
    /// Keeps the monitored regions and tells the listener of each start and stop. A plain phone
    /// has no location until the host sets one; each location set is passed on and raises
    /// Entered or Exited for the regions whose inside it enters or leaves.
    /// </summary>
    public class GeofenceImplementation : IGeofence
    {
        private const double EarthRadiusMetres = 6371000;
        private readonly Dictionary<string, GeofenceCircularRegion> _regions = new Dictionary<string, GeofenceCircularRegion>();
        private readonly HashSet<string> _inside = new HashSet<string>();
        private readonly IGeofenceListener _listener;

        public GeofenceImplementation(IGeofenceListener listener)
        {
            _listener = listener;
        }

        public IReadOnlyDictionary<string, GeofenceCircularRegion> Regions => _regions;

        public bool IsMonitoring => _regions.Count > 0;

        public GeofenceLocation LastKnownLocation { get; private set; }

        public void StartMonitoring(GeofenceCircularRegion region)
        {
            _regions[region.Id] = region;
            _listener.OnMonitoringStarted(region.Id);
        }

        public void StartMonitoring(IList<GeofenceCircularRegion> regions)
        {
            foreach (var region in regions)
            {
                StartMonitoring(region);
            }
        }

        public void StopMonitoring(string regionIdentifier)
        {
            if (!_regions.Remove(regionIdentifier))
            {
                return;
            }
            _inside.Remove(regionIdentifier);
            _listener.OnMonitoringStopped(regionIdentifier);
            if (_regions.Count == 0)
            {
                _listener.OnMonitoringStopped();
            }
        }

        public void StopMonitoringAllRegions()
        {
            foreach (var id in new List<string>(_regions.Keys))
            {
                StopMonitoring(id);
            }
        }

        public void IsLocationEnabled(Action<bool> returnAction)
        {
            // Answers true at once, while the plugin asks the phone whether its location services
            // are switched on.
            returnAction(true);
        }

        /// <summary>
        /// Exists only in this stub: here a host-set location drives the transitions through a
        /// distance check, while on Android the plugin receives its transitions from the platform's
        /// geofencing service.
        /// </summary>
        public void SetLocation(GeofenceLocation location)
        {
            LastKnownLocation = location;
            _listener.OnLocationChanged(location);
            foreach (var region in new List<GeofenceCircularRegion>(_regions.Values))
            {
                var inside = DistanceMetres(location, region) <= region.Radius;
                if (inside == _inside.Contains(region.Id))
                {
                    continue;
                }
                if (inside)
                {
                    _inside.Add(region.Id);
                }
                else
                {
                    _inside.Remove(region.Id);
                }
                if (inside ? region.NotifyOnEntry : region.NotifyOnExit)
                {
                    _listener.OnRegionStateChanged(new GeofenceResult
                    {
                        RegionId = region.Id,
                        Latitude = location.Latitude,
                        Longitude = location.Longitude,
                        Transition = inside ? GeofenceTransition.Entered : GeofenceTransition.Exited,
                    });
                }
            }
        }

        private static double DistanceMetres(GeofenceLocation location, GeofenceCircularRegion region)
        {
            double Radians(double degrees) => degrees * Math.PI / 180;
            var dLat = Radians(region.Latitude - location.Latitude);
            var dLon = Radians(region.Longitude - location.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                    + Math.Cos(Radians(location.Latitude)) * Math.Cos(Radians(region.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusMetres * Math.Asin(Math.Sqrt(a));
        }
    }

    public static class CrossGeofence
    {
        private static IGeofence _current;

        public static GeofencePriority GeofencePriority { get; set; }

        public static bool IsInitialized => _current != null;

        /// <summary>
        /// Throws until Initialize has been called with the listener type.
        /// </summary>
        public static IGeofence Current =>
            _current ?? throw new InvalidOperationException("CrossGeofence.Initialize must be called first");

        /// <summary>
        /// The stub ignores smallestDisplacement and both permission flags and asks for no
        /// permission, unlike the plugin, which keeps these settings for its platform code.
        /// </summary>
        public static void Initialize<T>(GeofencePriority priority, float smallestDisplacement, bool requestLocationPermission, bool requestNotificationPermission)
            where T : IGeofenceListener, new()
        {
            GeofencePriority = priority;
            _current = new GeofenceImplementation(new T());
        }
    }
}
