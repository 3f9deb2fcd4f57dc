// Stand-in for Google Play services (not served): Android.Gms.Maps.Model: LatLng, CameraPosition, BitmapDescriptor(Factory), MarkerOptions, Marker, GroundOverlayOptions, GroundOverlay.
using System;
using Android.Graphics;

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = Math.Clamp(latitude, -90, 90);
            Longitude = longitude >= -180 && longitude < 180 ? longitude : ((longitude - 180) % 360 + 360) % 360 - 180;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override bool Equals(object obj) => obj is LatLng other && other.Latitude.Equals(Latitude) && other.Longitude.Equals(Longitude);

        public override int GetHashCode() => (Latitude, Longitude).GetHashCode();

        public override string ToString() => $"lat/lng: ({Latitude},{Longitude})";
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        /// <summary>
        /// A null target is kept here, as from a Builder never given Target, unlike Play services,
        /// which throws when the camera target is null.
        /// </summary>
        public CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }

        public float Zoom { get; }

        public static Builder InvokeBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private LatLng _target;
            private float _zoom;

            public Builder Target(LatLng location)
            {
                _target = location;
                return this;
            }

            public Builder Zoom(float zoom)
            {
                _zoom = zoom;
                return this;
            }

            public CameraPosition Build() => new CameraPosition(_target, _zoom);
        }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor(image);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }

        public BitmapDescriptor Icon { get; private set; }

        public (float U, float V) AnchorPoint { get; private set; } = (0.5f, 1f);

        public MarkerOptions SetPosition(LatLng latlng)
        {
            Position = latlng;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor iconDescriptor)
        {
            Icon = iconDescriptor;
            return this;
        }

        public MarkerOptions Anchor(float u, float v)
        {
            AnchorPoint = (u, v);
            return this;
        }
    }

    /// <summary>
    /// A marker on a map, until removed.
    /// </summary>
    public sealed class Marker : Java.Lang.Object
    {
        private readonly Action<Marker> _remove;

        internal Marker(string id, MarkerOptions options, Action<Marker> remove)
        {
            Id = id;
            Position = options.Position;
            Icon = options.Icon;
            _remove = remove;
        }

        public string Id { get; }

        public LatLng Position { get; set; }

        public BitmapDescriptor Icon { get; private set; }

        public void SetIcon(BitmapDescriptor iconDescriptor) => Icon = iconDescriptor;

        public void Remove() => _remove(this);
    }

    public sealed class GroundOverlayOptions : Java.Lang.Object
    {
        public LatLng Location { get; private set; }

        public float Width { get; private set; }

        public BitmapDescriptor Image { get; private set; }

        /// <summary>
        /// A negative width is kept here, unlike Play services, which throws
        /// IllegalArgumentException for it.
        /// </summary>
        public GroundOverlayOptions Position(LatLng location, float width)
        {
            Location = location;
            Width = width;
            return this;
        }

        public GroundOverlayOptions InvokeImage(BitmapDescriptor imageDescriptor)
        {
            Image = imageDescriptor;
            return this;
        }
    }

    /// <summary>
    /// An image laid on a map, until removed.
    /// </summary>
    public sealed class GroundOverlay : Java.Lang.Object
    {
        private readonly Action<GroundOverlay> _remove;

        internal GroundOverlay(GroundOverlayOptions options, Action<GroundOverlay> remove)
        {
            Position = options.Location;
            Width = options.Width;
            _remove = remove;
        }

        public LatLng Position { get; set; }

        public float Width { get; private set; }

        /// <summary>
        /// Any value is taken here, unlike Play services, which throws IllegalArgumentException for
        /// a transparency outside 0 to 1.
        /// </summary>
        public float Transparency { get; set; }

        public void SetDimensions(float width) => Width = width;

        public void Remove() => _remove(this);
    }
}
