// Stand-in for Google Play services (not served): Android.Gms.Maps.GoogleMap, a map with its camera, markers and overlays.
using System;
using System.Collections.Generic;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    /// <summary>
    /// Keeps its camera, type, markers and overlays; no tiles are drawn. The camera moves at
    /// once, and each move raises CameraMove.
    /// </summary>
    public sealed class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNone = 0;
        public const int MapTypeNormal = 1;
        public const int MapTypeSatellite = 2;

        private readonly List<Marker> _markers = new List<Marker>();
        private readonly List<GroundOverlay> _overlays = new List<GroundOverlay>();
        private int _nextMarker;

        internal GoogleMap()
        {
        }

        public event EventHandler CameraMove;

        public event EventHandler<MapClickEventArgs> MapClick;

        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        public event EventHandler<MyLocationChangeEventArgs> MyLocationChange;

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2f);

        public int MapType { get; set; } = MapTypeNormal;

        public UiSettings UiSettings { get; } = new UiSettings();

        /// <summary>
        /// Setting it checks no location permission here, unlike Play services, which throws
        /// SecurityException when neither location permission is granted.
        /// </summary>
        public bool MyLocationEnabled { get; set; }

        public (int Left, int Top, int Right, int Bottom) Padding { get; private set; }

        public IReadOnlyList<Marker> Markers => _markers.AsReadOnly();

        public IReadOnlyList<GroundOverlay> GroundOverlays => _overlays.AsReadOnly();

        /// <summary>
        /// Options without a position give a marker with a null Position here, unlike Play
        /// services, which throws IllegalArgumentException for them.
        /// </summary>
        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker("m" + _nextMarker++, options, m => _markers.Remove(m));
            _markers.Add(marker);
            return marker;
        }

        public GroundOverlay AddGroundOverlay(GroundOverlayOptions options)
        {
            // Options without an image or a position still give an overlay here, unlike Play
            // services, which throws IllegalArgumentException for either.
            var overlay = new GroundOverlay(options, o => _overlays.Remove(o));
            _overlays.Add(overlay);
            return overlay;
        }

        public void MoveCamera(CameraUpdate update)
        {
            CameraPosition = update.Apply(CameraPosition);
            CameraMove?.Invoke(this, EventArgs.Empty);
        }

        public void AnimateCamera(CameraUpdate update) => MoveCamera(update);

        public void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);

        /// <summary>
        /// A tap on the map where there is no marker.
        /// </summary>
        public void PerformMapClick(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));

        /// <summary>
        /// A tap on a marker; the map's own handling (centring on it) runs unless a handler took it.
        /// </summary>
        public bool PerformMarkerClick(Marker marker)
        {
            var args = new MarkerClickEventArgs(false, marker);
            MarkerClick?.Invoke(this, args);
            if (!args.Handled)
            {
                MoveCamera(CameraUpdateFactory.NewLatLngZoom(marker.Position, CameraPosition.Zoom));
            }

            return args.Handled;
        }

        /// <summary>
        /// The device's location as the my-location layer reports it, when the layer is on.
        /// </summary>
        public void PerformMyLocationChange(Android.Locations.Location location)
        {
            if (MyLocationEnabled)
            {
                MyLocationChange?.Invoke(this, new MyLocationChangeEventArgs(location));
            }
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point)
            {
                Point = point;
            }

            public LatLng Point { get; }
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(bool handled, Marker marker)
            {
                Handled = handled;
                Marker = marker;
            }

            public bool Handled { get; set; }

            public Marker Marker { get; }
        }

        public class MyLocationChangeEventArgs : EventArgs
        {
            public MyLocationChangeEventArgs(Android.Locations.Location location)
            {
                Location = location;
            }

            public Android.Locations.Location Location { get; }
        }
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        internal UiSettings()
        {
        }

        public bool ZoomControlsEnabled { get; set; }

        public bool CompassEnabled { get; set; } = true;

        public bool MyLocationButtonEnabled { get; set; } = true;

        public bool MapToolbarEnabled { get; set; } = true;
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(Func<CameraPosition, CameraPosition> apply)
        {
            Apply = apply;
        }

        internal Func<CameraPosition, CameraPosition> Apply { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(_ => cameraPosition);

        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate(_ => new CameraPosition(latLng, zoom));
    }

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }
}
