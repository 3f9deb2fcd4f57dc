/*
 * Hosts a Google MapFragment that fills the control. On top of it sit a segmented control that
 * switches between normal and satellite map types, and an address popup kept just below the bottom
 * edge until it slides in. Initialize builds the children and commits the fragment into a
 * container found by id. It asks for the map asynchronously only once location permissions are
 * granted; setting LocationPermissionsGranted tries again. When the map is ready, its UI settings
 * are turned off and the virtual OnMapReady lets a subclass act. Subclasses then use
 * UpdateMapsCameraPosition, ShowAddress and HideAddress, which need the map and layout to exist.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Graphics;
using Java.Lang;
using Resources;

namespace Gandalf.Droid.Shared.ViewControls.MapControl
{
    public class MapControl : ViewGroup
    {
        protected MapFragment _mapFragment;
        protected GoogleMap _googleMap;
        protected Graphics.SegmentedControl _segmentedControl;
        protected FrameLayout _mapFragmentContainer;
        protected TextView _locationAddress;
        protected FrameLayout _locationAddressContainer;

        protected const int DefaultZoomLevel = 16;

        Geocoder _geoCoder;
        GNOnMapReady _mapReadyCallback;
        /// <summary>
        /// True only while a map request is pending: it is set just before GetMapAsync and cleared
        /// in the ready handler.
        /// </summary>
        bool _mapLoaded;
        int _topMargin;
        int _leftRightMargin;
        int _segmentedControlHeight;
        int _addressContainerMarginLeftRight;
        int _addressContainerPaddingTopBottom;
        int _addressContainerMarginTopBottom;
        bool locationPermissionsGranted;
        /// <summary>
        /// Assigning a new value calls GetGoogleMaps again, so a map request blocked by missing
        /// permissions can go ahead once they are granted.
        /// </summary>
        public bool LocationPermissionsGranted
        {
            get => locationPermissionsGranted;
            set
            {
                if (locationPermissionsGranted == value)
                    return;
                locationPermissionsGranted = value;
                GetGoogleMaps();
            }
        }


        #region Constructors

        public MapControl(Context context) : base(context)
        {
            Initialize();
        }

        public MapControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public MapControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            // One callback instance is reused; its MapReady event delivers the GoogleMap to this
            // control.
            _mapReadyCallback = new GNOnMapReady();

            // All spacing is converted from dp to pixels once, here, and reused by measure, layout
            // and the animations.
            _topMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 20f, Context.Resources.DisplayMetrics);
            _leftRightMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 25f, Context.Resources.DisplayMetrics);
            _segmentedControlHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 36f, Context.Resources.DisplayMetrics);
            _addressContainerMarginLeftRight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 40f, Context.Resources.DisplayMetrics);
            _addressContainerPaddingTopBottom = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 12f, Context.Resources.DisplayMetrics);
            _addressContainerMarginTopBottom = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 35f, Context.Resources.DisplayMetrics);

            _mapFragmentContainer = new FrameLayout(Context);
            // The container needs a fixed id because the fragment transaction in SetupMapFragment
            // places the MapFragment by that id.
            _mapFragmentContainer.Id = Resource.Id.map_fragment_container;
            AddView(_mapFragmentContainer);
            SetupMapFragment();
            // Runs only after SetupMapFragment, because GetGoogleMaps calls GetMapAsync on the
            // fragment it created.
            GetGoogleMaps();

            _segmentedControl = new Graphics.SegmentedControl(Context);
            _segmentedControl.LeftPressed += ShowNormalMapType;
            _segmentedControl.RightPressed += ShowSatelliteMapType;
            AddView(_segmentedControl);

            _locationAddress = new TextView(Context);
            _locationAddress.LayoutParameters = new FrameLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            _locationAddress.Gravity = GravityFlags.Center;

            _locationAddressContainer = new FrameLayout(Context);
            _locationAddressContainer.AddView(_locationAddress);
            _locationAddressContainer.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.popup_detailed_background);
            // The popup background resource must be a GradientDrawable, so that its fill and 1 px
            // stroke can be recolored from the light theme.
            var shape = _locationAddressContainer.Background as GradientDrawable;
            shape.SetColor(SharedThemeManager.LightTheme.Background2.ToDroidColor().ToArgb());
            shape.SetStroke(Context.GetPxValue(1), SharedThemeManager.LightTheme.Background3.ToDroidColor().ToArgb());
            _locationAddressContainer.Background = shape;

            _locationAddressContainer.SetForegroundGravity(GravityFlags.Center);
            // A 2 dp elevation gives the address popup a shadow over the map.
            _locationAddressContainer.Elevation = TypedValue.ApplyDimension(ComplexUnitType.Dip, 2f, Context.Resources.DisplayMetrics);

            AddView(_locationAddressContainer);

            _geoCoder = new Geocoder(Context);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Detaches the two segmented-control handlers when the control is finalized.
        /// </summary>
        ~MapControl()
        {
            _segmentedControl.LeftPressed -= ShowNormalMapType;
            _segmentedControl.RightPressed -= ShowSatelliteMapType;
        }

        #endregion

        #region Private Methods

        void SetupMapFragment()
        {
            _mapFragment = new MapFragment();
            // Context must be an Activity, because its FragmentManager hosts the map fragment.
            var fragmentTransaction = ((Activity)Context).FragmentManager.BeginTransaction();
            fragmentTransaction.Replace(_mapFragmentContainer.Id, _mapFragment);
            fragmentTransaction.Commit();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            var height = MeasureSpec.GetSize(heightMeasureSpec);
            var width = MeasureSpec.GetSize(widthMeasureSpec);

            // The segmented control may use at most the width less both side margins, and at most
            // 36 dp of height.
            _segmentedControl.Measure(MeasureSpec.MakeMeasureSpec(width - _leftRightMargin * 2, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(_segmentedControlHeight, MeasureSpecMode.AtMost));

            _mapFragmentContainer.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
            _mapFragment.View?.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));

            // The address width is the full width less three times 40 dp. At a density of 3 (120
            // px per margin) and a width of 1080 px this gives 720 px, matching the 1.5-margin
            // insets on each side in OnLayout (180 to 900).
            _locationAddressContainer.Measure(MeasureSpec.MakeMeasureSpec(width - _addressContainerMarginLeftRight * 3, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            _segmentedControl.Layout(
                _leftRightMargin,
                _topMargin,
                Width - _leftRightMargin,
                _segmentedControl.MeasuredHeight + _topMargin
            );

            _mapFragmentContainer.Layout(0, 0, Width, Height);
            _mapFragment.View?.Layout(0, 0, Width, Height);

            // Top is set to Height, so the popup sits just below the visible area until
            // ShowAddress moves it up by changing Y.
            _locationAddressContainer.Layout(
                (int)(_addressContainerMarginLeftRight * 1.5f),
                Height,
                Width - (int)(_addressContainerMarginLeftRight * 1.5f),
                Height + _locationAddressContainer.MeasuredHeight
            );

            // Applies the 12 dp inner padding on all four sides at every layout pass.
            _locationAddressContainer.SetPadding(_addressContainerPaddingTopBottom, _addressContainerPaddingTopBottom, _addressContainerPaddingTopBottom, _addressContainerPaddingTopBottom);
        }

        void GetGoogleMaps()
        {
            // Skips when a map already exists or a request is pending. This also keeps the handler
            // below from being subscribed twice. Without permissions it returns after asking for
            // them.
            if (_googleMap != null || _mapLoaded || !HasLocationPermissions())
                return;

            // Clears the pending flag, stores the map, hides the built-in zoom, compass,
            // my-location and toolbar controls, then hands over to OnMapReady.
            _mapReadyCallback.MapReady += (object sender, EventArgs args) => {
                _mapLoaded = false;
                _googleMap = _mapReadyCallback.Map;
                _googleMap.UiSettings.ZoomControlsEnabled = false;
                _googleMap.UiSettings.CompassEnabled = false;
                _googleMap.UiSettings.MyLocationButtonEnabled = false;
                _googleMap.UiSettings.MapToolbarEnabled = false;
                OnMapReady();
			};

            _mapLoaded = true;
            _mapFragment.GetMapAsync(_mapReadyCallback);
        }

        bool HasLocationPermissions()
        {
            var permissions = new string[]
            {
                Manifest.Permission.AccessFineLocation,
                Manifest.Permission.AccessCoarseLocation
            };

            // Both fine and coarse location must be granted; one alone counts as missing.
            var hasPermissions = permissions.All(p => ContextCompat.CheckSelfPermission(Context, p) == global::Android.Content.PM.Permission.Granted);

            // As a side effect, each failed check shows the system permission request with request
            // code 1; the result goes to the Activity, not to this control.
            if (!hasPermissions)
                ActivityCompat.RequestPermissions((Activity)Context, permissions, 1);

            return hasPermissions;
        }

        /// <summary>
        /// Hook for subclasses; it runs only after the map has been set and configured.
        /// </summary>
        protected virtual void OnMapReady()
        {

        }

        protected void UpdateMapsCameraPosition(LatLng location)
        {
            // Moves the camera at once, without animation, to the given point at zoom level 16. It
            // needs the map to be ready, because the map reference is used without a null check.
            var builder = CameraPosition.InvokeBuilder();
            builder.Target(location);
            builder.Zoom(DefaultZoomLevel);
            var camUpdate = CameraUpdateFactory.NewCameraPosition(builder.Build());
            _googleMap.MoveCamera(camUpdate);
        }

        void ShowNormalMapType(object sender, EventArgs e)
        {
            // Does nothing before the map is ready or when the normal type is already shown; the
            // satellite handler below works the same way.
            if (_googleMap == null || _googleMap.MapType == GoogleMap.MapTypeNormal)
                return;
            _googleMap.MapType = GoogleMap.MapTypeNormal;
        }

        void ShowSatelliteMapType(object sender, EventArgs e)
        {
            if (_googleMap == null || _googleMap.MapType == GoogleMap.MapTypeSatellite)
                return;
            _googleMap.MapType = GoogleMap.MapTypeSatellite;
        }

        protected async void ShowAddress(LatLng position, string timeStr)
        {
            // async void, so callers cannot await it. A null or blank geocoding result leaves the
            // popup unchanged.
            string message = await GetAddressFromLocation(position);

            if (!string.IsNullOrWhiteSpace(message))
            {
                // The text is the last-seen label and time, then a separator line and a blank
                // line, then the address.
                message = $"{(global::Resources.Strings.FinderLocationLabelLastSeen)} {timeStr}\n_________________\n\n{message}";
                _locationAddress.Text = message;

                // Measures again with the new text so that the animation target uses the popup's
                // current height.
                _locationAddressContainer.Measure(MeasureSpec.MakeMeasureSpec(Width - _addressContainerMarginLeftRight * 2, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(Height, MeasureSpecMode.AtMost));

                // Target Y is Height minus the popup height, minus 12 dp and 35 dp, so the popup's
                // bottom settles 47 dp above the control's bottom. It moves there in 200 ms with
                // ease-in and ease-out.
                var animateUp = ValueAnimator.OfInt((int)_locationAddressContainer.GetY(), Height - _locationAddressContainer.MeasuredHeight - _addressContainerPaddingTopBottom - _addressContainerMarginTopBottom);

                animateUp.SetDuration(200);
                animateUp.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) => {
                    _locationAddressContainer.SetY((float)e.Animation.AnimatedValue);
                };
                animateUp.SetInterpolator(new AccelerateDecelerateInterpolator());
                animateUp.Start();
            }
        }

        protected void HideAddress()
        {
            // Slides back to Y = Height, just off the bottom edge, over 200 ms.
            var animateDown = ValueAnimator.OfInt((int)_locationAddressContainer.GetY(), Height);
            animateDown.SetDuration(200);
            animateDown.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) => {
                _locationAddressContainer.SetY((float)e.Animation.AnimatedValue);
            };
            // The text is cleared only after the slide ends, so it stays readable while moving
            // out.
            animateDown.AnimationEnd += (object sender, EventArgs e) => { _locationAddress.Text = string.Empty; };
            animateDown.SetInterpolator(new AccelerateDecelerateInterpolator());
            animateDown.Start();
        }

        protected async Task<string> GetAddressFromLocation(LatLng position)
        {
            string addressString = string.Empty;
            try
            {
                // Asks the geocoder for at most one address.
                var addresses = await _geoCoder.GetFromLocationAsync(position.Latitude, position.Longitude, 1);

                // Returns null when there is no match, unlike the empty or partial string that
                // follows an exception.
                if (addresses == null || !addresses.Any())
                    return null;

                var address = addresses[0];

                // The first address line is used only when MaxAddressLineIndex is above 0. The
                // result has the form "line, postal locality", and any part that is missing or
                // blank is left out.
                addressString = address.MaxAddressLineIndex > 0 ? $"{address.GetAddressLine(0)}, " : string.Empty;

                if (!string.IsNullOrWhiteSpace(address.PostalCode))
                    addressString = $"{addressString}{address.PostalCode} ";

                if (!string.IsNullOrWhiteSpace(address.Locality))
                    addressString = $"{addressString}{address.Locality}";
            }
            catch (System.Exception)
            {

            }
            // An exception from the geocoder is swallowed, so the caller gets whatever was built
            // before it, possibly an empty string.
            return addressString;
        }

        #endregion
    }

    /// <summary>
    /// Derives from Java.Lang.Object so that it can implement the Java callback interface that the
    /// fragment calls.
    /// </summary>
    public class GNOnMapReady : Java.Lang.Object, IOnMapReadyCallback
    {
        public GoogleMap Map { get; private set; }

        public event EventHandler MapReady;

        public void OnMapReady(GoogleMap googleMap)
        {
            Map = googleMap;
            // Map is stored before the event is raised, so handlers can read it at once.
            MapReady?.Invoke(this, EventArgs.Empty);
        }
    }
}
