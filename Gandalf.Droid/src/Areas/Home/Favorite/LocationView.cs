/*
 * Shows a favorite's location on a Google Map inside an MvvmCross-bound Android layout. Bindings
 * push the view model's current region, marker region, dim flag, map-type segment and GPS overlay
 * state into this view's property setters, and each setter reruns the matching map or layout
 * update. The map arrives asynchronously from the activity's MapFragment, so map work is skipped
 * through null checks until the ready callback stores it and reapplies the camera and view. With
 * no marker region, the current location is drawn as three ground overlays pulsed by two
 * ValueAnimators whose sizes are turned into meters from latitude and zoom; with a marker region,
 * a tinted pin replaces them. A Geocoder reverse lookup fills the address label, and raw
 * coordinates are shown if the lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Common.Logging;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.MapControl;
using Gandalf.Droid.Shared.ViewControls.SegmentedControl;
using Gandalf.Droid.Utils;
using Gandalf.ViewModels.Favorites;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Plugins.Visibility;
using Plugin.Geofence.Abstractions;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    /// <summary>
    /// Registers this Java type name so layout XML can inflate the view under that name.
    /// </summary>
    [Register("favorite.details.LocationView")]
    public class LocationView : GNRelativeLayout<SectionLocationViewModel>
	{
        /// <summary>
        /// Receives the errors from the background region refresh and from the reverse geocoding
        /// lookup.
        /// </summary>
        private static readonly ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<LocationView>();
        
        /// <summary>
        /// Holds the inverse of the bound GPS overlay flag. While true, the connection panel
        /// replaces the map content and GetGoogleMaps does nothing.
        /// </summary>
        private bool _connectionProblems;
        
        /// <summary>
        /// True from the GetMapAsync request until the ready callback fires, so a second request is
        /// not started while one is pending.
        /// </summary>
        private bool _gettingMap;

        /// <summary>
        /// Holds the inverse of the value bound into IsMapDimmed. While true, the circles and the
        /// address container are not shown.
        /// </summary>
        private bool _isMapDimmed;
        
        private ScrollView _scrollContentContainer;
        
        private ImageView _helperArrowImage;

        private TextView _helperText;

        private TextView _locationAddress;

        private FrameLayout _locationAddressContainer;

        private View _helperBg;

        private SegmentedControl _segmentedControl;

        /// <summary>
        /// Each options object is built once from the first location that needs it. Its
        /// GroundOverlay is created again on every AddCircleToMap and removed in
        /// RemoveCircleFromMap.
        /// </summary>
        private GroundOverlayOptions _innerCircleOptions;
        private GroundOverlay _innerCircle;

        private GroundOverlayOptions _centralCircleOptions;
        private GroundOverlay _centralCircle;

        private GroundOverlayOptions _outerCircleOptions;
        private GroundOverlay _outerCircle;

        /// <summary>
        /// Rebuilt for every new marker. _marker keeps the last marker added, so the next update
        /// can remove it before adding a replacement.
        /// </summary>
        private MarkerOptions _markerOptions;
        private Marker _marker;

        private LabelControl _locationToggleLabel;
        private LabelControl _connectionHeader;

        private LinearLayout _connectionContainer;
        private LabelControl _connectionText;
        private ButtonControl _connectionSettingsButton;

        private GoogleMap _map;
        /// <summary>
        /// Updated on every camera move. The animation handlers read its zoom to rescale the
        /// circles and use DefaultZoom until the first move.
        /// </summary>
        private CameraPosition _currentPosition;

        /// <summary>
        /// 0 selects the normal map type and 1 the satellite type. Other values are stored but
        /// change nothing.
        /// </summary>
        private int _mapSelectedState;
        /// <summary>
        /// Used both as the zoom of every camera update and as the fallback zoom when the circles
        /// are scaled.
        /// </summary>
        private const int DefaultZoom = 16;

        /// <summary>
        /// The region the camera centers on and where the pulsing circles are drawn.
        /// </summary>
        private GeofenceCircularRegion _currentLocation;
        /// <summary>
        /// When set, a pin at this region replaces the pulsing circles.
        /// </summary>
        private GeofenceCircularRegion _setAnnotation;

        private Switch _locationSwitch;
        
        private MapFragment _mapFragment;

        /// <summary>
        /// Both animators run only while circles are on the map. RemoveCircleFromMap unhooks,
        /// cancels and disposes them.
        /// </summary>
        private ValueAnimator _outerAnimation;
        private ValueAnimator _innerAnimation;

		/// <summary>
		/// The three standard Android view constructors. Each one runs Initialize, so view setup
		/// does not depend on whether the view came from code or XML.
		/// </summary>
		public LocationView(Context context) : base(context)
		{
            Initialize();
        }

		public LocationView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		    Initialize();
        }

		public LocationView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		    Initialize();
        }

		void Initialize()
		{
        }

        /// <summary>
        /// Runs after XML inflation, so the child views looked up in GetChildViews already exist.
        /// Binding happens now if a DataContext is set, otherwise DelayBind defers BindView until
        /// one arrives.
        /// </summary>
        protected override void OnFinishInflate()
		{
            base.OnFinishInflate();
            GetChildViews();

            if (DataContext != null)
		    {
                BindView();
            }
            else
            {
                this.DelayBind(BindView);
            }
        }

        /// <summary>
        /// Caches every child view, styles the address box and, only when hosted in an Activity,
        /// looks up the map fragment and starts loading the map. It expects the address container's
        /// background to be a GradientDrawable, because that cast result is used without a check.
        /// </summary>
        private void GetChildViews()
        {
            _scrollContentContainer = FindViewById<ScrollView>(Resource.Id.sectionLocationMapScrollContentContainer);
            _locationToggleLabel = FindViewById<LabelControl>(Resource.Id.locationToggleLabel);
            _helperArrowImage = FindViewById<ImageView>(Resource.Id.helperArrowImage);
            _locationAddress = FindViewById<TextView>(Resource.Id.locationAddress);
            _locationAddressContainer = FindViewById<FrameLayout>(Resource.Id.locationAddressContainer);
            _locationSwitch = FindViewById<Switch>(Resource.Id.locationSwitch);
            // The switch is tinted here once, before any binding can change its state.
            _locationSwitch.TintDefaultColors();
            _helperText = FindViewById<TextView>(Resource.Id.helperText);

            _helperBg = FindViewById<View>(Resource.Id.helperBg);

            _connectionHeader = FindViewById<LabelControl>(Resource.Id.connectionHeader);
            _connectionText = FindViewById<LabelControl>(Resource.Id.connectionText);
            _connectionSettingsButton = FindViewById<ButtonControl>(Resource.Id.connectionSettingsButton);
            _connectionContainer = FindViewById<LinearLayout>(Resource.Id.connectionContainer);

            _segmentedControl = FindViewById<SegmentedControl>(Resource.Id.locationSegmentedControl);

            GradientDrawable locationAddressContainerDrawable = _locationAddressContainer.Background as GradientDrawable;
            locationAddressContainerDrawable.SetColor(SharedThemeManager.LightTheme.Background2.ToDroidColor());
            locationAddressContainerDrawable.SetStroke(Context.GetPxValue(1), SharedThemeManager.LightTheme.Background3.ToDroidColor());
            // Assigns the recolored drawable back as the background after its fill and 1-dp stroke
            // are set.
            _locationAddressContainer.Background = locationAddressContainerDrawable;

            _locationAddress.SetTextStyle(SharedThemeManager.LightTheme.FontStyles.CaptionCentered);
            
            // The map fragment can only be found through an Activity's FragmentManager. In any
            // other context, _mapFragment stays null and no map is requested here.
            if (Context is Activity activity)
            {
                _mapFragment = activity.FragmentManager.FindFragmentById<MapFragment>(Resource.Id.mapFragment);
                GetGoogleMaps();
            }
        }

        /// <summary>
        /// Returns early if no DataContext is set. Otherwise it builds one binding set and applies
        /// it, so every bound setter below receives its first value when Apply runs.
        /// </summary>
        private void BindView()
        {
            if (DataContext == null)
            {
                return;
            }

            MvxInvertedVisibilityValueConverter invertedVisibilityConverter = new MvxInvertedVisibilityValueConverter();

            var bindingSet = this.CreateBindingSet<LocationView, SectionLocationViewModel>();

            // Every change of the view model region recenters the camera and redraws the circles
            // and the address through the CurrentLocation setter.
            bindingSet.Bind(this)
                .For(x => x.CurrentLocation)
                .To(vm => vm.FavoriteMapLocationViewModel.CurrentRegion);

            // DimmMap goes through the inverted visibility converter, and the IsMapDimmed setter
            // negates the result again before storing it.
            bindingSet.Bind(this)
                .For(x => x.IsMapDimmed)
                .To(vm => vm.FavoriteMapLocationViewModel.DimmMap)
                .WithConversion(invertedVisibilityConverter);

            // A non-null region here switches the display from the pulsing circles to a pin.
            bindingSet.Bind(this)
                .For(x => x.SetAnnotation)
                .To(vm => vm.FavoriteMapLocationViewModel.MapTag);
            
            bindingSet.Bind(_locationToggleLabel)
                .To<SectionLocationViewModel>(vm => vm.ToggleLocationLabel);

            // Two-way, so a user toggle writes MapSwitchState back to the view model.
            bindingSet.Bind(_locationSwitch)
                .For(x => x.Checked)
                .To<SectionLocationViewModel>(vm => vm.FavoriteMapLocationViewModel.MapSwitchState)
                .TwoWay();

            // The same GPSAvailableOverlay value also drives ConnectionProblems further down, so
            // the switch's enabled state and the connection panel follow one source.
            bindingSet.Bind(_locationSwitch)
                .For(x => x.Enabled)
                .To<SectionLocationViewModel>(vm => vm.FavoriteMapLocationViewModel.GPSAvailableOverlay);
            
            // The helper arrow, text and background, and the segmented control further down, share
            // one inverted DimmMap visibility, so they show and hide together.
            bindingSet.Bind(_helperArrowImage)
                .For("Visibility")
                .To<SectionLocationViewModel>(vm => vm.FavoriteMapLocationViewModel.DimmMap)
                .WithConversion(invertedVisibilityConverter);

            bindingSet.Bind(_helperText)
                .For("Visibility")
                .To<SectionLocationViewModel>(vm => vm.FavoriteMapLocationViewModel.DimmMap)
                .WithConversion(invertedVisibilityConverter);

            bindingSet.Bind(_helperBg)
                .For("Visibility")
                .To<SectionLocationViewModel>(vm => vm.FavoriteMapLocationViewModel.DimmMap)
                .WithConversion(invertedVisibilityConverter);
            
            bindingSet.Bind(_segmentedControl)
                .To<SectionLocationViewModel>(vm => vm.FavoriteMapLocationViewModel.LocationSegmentedViewModel);

            bindingSet.Bind(_segmentedControl)
                .For("Visible")
                .To<SectionLocationViewModel>(vm => vm.FavoriteMapLocationViewModel.DimmMap)
                .WithConversion(invertedVisibilityConverter);

            // The segment index reaches MapSelectedState, which maps 0 and 1 to the two map types.
            bindingSet.Bind(this)
                .For(v => v.MapSelectedState)
                .To<SectionLocationViewModel>(vm => vm.FavoriteMapLocationViewModel.SelectedSegment);

            bindingSet.Bind(_connectionHeader)
                .To<SectionLocationViewModel>(vm => vm.FavoriteMapLocationViewModel.GPSAvailableOverlayTextHeader);

            bindingSet.Bind(_connectionText)
                .To<SectionLocationViewModel>(vm => vm.FavoriteMapLocationViewModel.GPSAvailableOverlayText);

            bindingSet.Bind(_connectionSettingsButton)
                .To<SectionLocationViewModel>(vm => vm.FavoriteMapLocationViewModel.GPSAvailableOverlaySettingsButton);

            // The ConnectionProblems setter stores the negation of this value and then swaps the
            // connection panel and the scroll content.
            bindingSet.Bind(this)
                .For(v => v.ConnectionProblems)
                .To<SectionLocationViewModel>(vm => vm.FavoriteMapLocationViewModel.GPSAvailableOverlay);
            
            bindingSet.Apply();
        }

        /// <summary>
        /// The setter always stores the value, but the map type only changes once _map exists,
        /// because both map-type helpers return while it is null.
        /// </summary>
        public int MapSelectedState
        {
            get => _mapSelectedState;
            set
            {
                _mapSelectedState = value;
                
                if (_mapSelectedState == 0)
                {
                    ShowNormalMapType();
                } 
                else if (_mapSelectedState == 1)
                {
                    ShowSatelliteMapType();
                }
            }
        }

        /// <summary>
        /// Example: binding true stores false, so the scroll content is shown and the connection
        /// panel is hidden. Binding false shows the connection panel instead.
        /// </summary>
        public bool ConnectionProblems
	    {
	        get => _connectionProblems;
	        set
	        {
	            _connectionProblems = !value;
	            ShowConnectionProblems();
	        }
	    }

        /// <summary>
        /// Example: a bound true becomes false, so the circles and the address lookup are allowed.
        /// The setter then refreshes both through UpdateMapView.
        /// </summary>
        public bool IsMapDimmed
        {
            get => _isMapDimmed;
            set
            {
                _isMapDimmed = !value;
                UpdateMapView();
            }
        }

        /// <summary>
        /// A null region is stored but changes nothing on screen, so the last camera position,
        /// circles and address stay as they were.
        /// </summary>
        public GeofenceCircularRegion CurrentLocation
        {
            get => _currentLocation;
            set
            {
                _currentLocation = value;

                if (_currentLocation == null)
                {
                    return;
                }
                
                UpdateMapsCameraPosition();
                UpdateMapView();
            }
        }

        /// <summary>
        /// Setting null brings back the pulsing circles, provided a location is known and the map
        /// is not dimmed. Setting a region puts a pin there.
        /// </summary>
        public GeofenceCircularRegion SetAnnotation
        {
            get => _setAnnotation;
            set
            {
                _setAnnotation = value;
                UpdateMarkerAndMyLocationVisibility();
            }
        }
        
        /// <summary>
        /// Re-enabling the view requests the map again if needed and reloads the current region.
        /// Disabling only changes the base flag.
        /// </summary>
        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                if (value)
                {
                    // This starts on the UI thread. Only the region lookup inside RefreshMapFragments
                    // runs in a background task, and failures are logged.
                    RefreshMapFragments().ContinueWith(t => logger.Error(t.Exception, "Problems refreshing the map."), TaskContinuationOptions.OnlyOnFaulted);
                }
            }
        }

        /// <summary>
        /// The region lookup runs on a pool thread. The await resumes on the calling
        /// synchronization context, so InitSwitch and UpdateMapView run on the thread that set
        /// Enabled.
        /// </summary>
        private async Task RefreshMapFragments()
        {
            GetGoogleMaps();

            await Task.Run(async () =>
            {
                await ViewModel.FavoriteMapLocationViewModel.SetCurrentRegion();
            });
            
            ViewModel.FavoriteMapLocationViewModel.InitSwitch();
            UpdateMapView();
        }
        
        /// <summary>
        /// Does nothing while connection problems are flagged. If the map exists or a request is
        /// pending, it only recenters the camera, and that call does nothing until _map is set.
        /// Otherwise it requests the map once and configures it in the callback.
        /// </summary>
        private void GetGoogleMaps()
        {
            if (_connectionProblems)
            {
                return;
            }
            if (_map != null || _gettingMap)
            {
                UpdateMapsCameraPosition();
            }
            else
            {
                GNOnMapReady mapReadyCallback = new GNOnMapReady();
                mapReadyCallback.MapReady += (sender, args) =>
                {
                    // Cleared before _map is set. From here on, later calls recenter the camera
                    // instead of requesting the map again.
                    _gettingMap = false; 
                    _map = mapReadyCallback.Map;

                    // Turns off the built-in zoom controls, compass, my-location button and map
                    // toolbar.
                    _map.UiSettings.ZoomControlsEnabled = false;
                    _map.UiSettings.CompassEnabled = false;
                    _map.UiSettings.MyLocationButtonEnabled = false;
                    _map.UiSettings.MapToolbarEnabled = false;

                    // Keeps _currentPosition current, so the circle sizes follow the user's zoom.
                    _map.CameraMove += CameraMoved;
                    
                    // Reapplies the camera and the view, because setters that ran before the map
                    // existed skipped their map work.
                    UpdateMapsCameraPosition();
                    UpdateMapView();
                };

                _gettingMap = true;
                _mapFragment.GetMapAsync(mapReadyCallback);
            }
        }

        /// <summary>
        /// The sender is cast with a null-conditional, so a sender that is not a GoogleMap clears
        /// the stored position and the default zoom is used again.
        /// </summary>
        private void CameraMoved(object sender, EventArgs e)
        {
            _currentPosition = (sender as GoogleMap)?.CameraPosition;
        }

        /// <summary>
        /// Jumps the camera without animation to the current location at DefaultZoom. It does
        /// nothing without a location, and the camera call is skipped while _map is null.
        /// </summary>
        private void UpdateMapsCameraPosition()
        {
            if (CurrentLocation == null)
            {
                return;
            }

            LatLng currentPositionLatLng = new LatLng(CurrentLocation.Latitude, CurrentLocation.Longitude);

            CameraPosition.Builder builder = CameraPosition.InvokeBuilder();
            builder.Target(currentPositionLatLng);
            builder.Zoom(DefaultZoom);

            CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(builder.Build());
            _map?.MoveCamera(cameraUpdate);
        }

        /// <summary>
        /// Draws the circles or the pin first, then starts the address lookup, which is not
        /// awaited.
        /// </summary>
        private void UpdateMapView()
        {
            UpdateMarkerAndMyLocationVisibility();
            DoShowLocationAddrees();
        }

        /// <summary>
        /// Chooses between two displays. Without an annotation, the old pin is removed and the
        /// circles are redrawn if allowed. With an annotation, the circles are removed and one pin
        /// is placed at the annotation's coordinates.
        /// </summary>
        private void UpdateMarkerAndMyLocationVisibility()
        {
            if (_setAnnotation == null)
            {
                _marker?.Remove();
                // Reads the IsMapDimmed getter, which returns the stored negation and not the
                // value the binding sent.
                if (!IsMapDimmed && CurrentLocation != null)
                {
                    AddCircleToMap();
                }
            }
            else
            {
                RemoveCircleFromMap();
                // The circles are already removed, so before the map is ready nothing is shown
                // until the map-ready callback runs this again.
                if (_map == null)
                {
                    return;
                }
                
                _marker?.Remove();
                _markerOptions = new MarkerOptions();
                _markerOptions.SetPosition(new LatLng(SetAnnotation.Latitude, SetAnnotation.Longitude));
                _markerOptions.SetIcon(GetGnMarker());
                _marker = _map.AddMarker(_markerOptions);
            }
        }

        /// <summary>
        /// Builds the pin bitmap from the Pin drawable tinted with the theme's BrandAlternate
        /// color.
        /// </summary>
        private BitmapDescriptor GetGnMarker()
        {
            return BitmapDescriptorFactory.FromBitmap(TintHelper.TintBitMapFromDrawableRes(Resources, Resource.Drawable.Pin, SharedThemeManager.LightTheme.BrandAlternate));
        }

        /// <summary>
        /// This is async void, so exceptions that leave it cannot be observed by callers. That is
        /// why the whole lookup sits in a try block that logs errors.
        /// </summary>
        private async void DoShowLocationAddrees()
        {
            if (IsMapDimmed)
            {
                _locationAddressContainer.Visibility = ViewStates.Gone;
            }

            try
            {
                // Only the first geocoder result is requested. An empty or null result leaves the
                // label and the container as they were.
                if (!IsMapDimmed && CurrentLocation != null)
                {
                    Geocoder geocoder = new Geocoder(Context);
                    IList<Address> result = await geocoder.GetFromLocationAsync(CurrentLocation.Latitude, CurrentLocation.Longitude, 1);
                    if (result != null && result.Any())
                    {
                        _locationAddress.Text = GetAddressFromLocation(result);
                        _locationAddressContainer.Visibility = ViewStates.Visible;
                    }
                }
                else
                {
                    // When dimmed, the text is cleared as well as the container being hidden, so
                    // stale text does not reappear later.
                    _locationAddress.Text = string.Empty;
                }
            }
            catch (Exception problem)
            {
                logger.Error(problem, "Problems showing location address.");
                if (CurrentLocation != null && !IsMapDimmed)
                {
                    //Fall back to coordinates
                    _locationAddress.Text = $"{CurrentLocation.Longitude},  {CurrentLocation.Latitude}";
                    _locationAddressContainer.Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// Shows exactly one of the connection panel and the map scroll content, based on the
        /// stored flag.
        /// </summary>
        private void ShowConnectionProblems()
        {
            if (_connectionProblems)
            {
                _connectionContainer.Visibility = ViewStates.Visible;
                _scrollContentContainer.Visibility = ViewStates.Gone;
            }
            else
            {
                _connectionContainer.Visibility = ViewStates.Gone;
                _scrollContentContainer.Visibility = ViewStates.Visible;
            }
        }

        private string GetAddressFromLocation(IList<Address> result)
        {
            Address item = result[0];
            string address = item.MaxAddressLineIndex > 0 ? item.GetAddressLine(0) + ", " : string.Empty;

            if (!string.IsNullOrWhiteSpace(item.PostalCode))
            {
                address += item.PostalCode + " ";
            }
            if (!string.IsNullOrWhiteSpace(item.Locality))
            {
                address += item.Locality;
            }

            return address;
        }
        
        /// <summary>
        /// Sets the type only when the map exists and is not already normal.
        /// </summary>
        private void ShowNormalMapType()
        {
            if (_map == null || _map.MapType == GoogleMap.MapTypeNormal)
            {
                return;
            }
            
            _map.MapType = GoogleMap.MapTypeNormal;
        }

        /// <summary>
        /// Sets the type only when the map exists and is not already satellite.
        /// </summary>
        private void ShowSatelliteMapType()
        {
            if (_map == null || _map.MapType == GoogleMap.MapTypeSatellite)
            {
                return;
            }
            
            _map.MapType = GoogleMap.MapTypeSatellite;
        }
        
        /// <summary>
        /// Removes any existing circles and animators first, so repeated calls never stack overlays
        /// or leave orphaned animators running. The outer overlay is added first and the inner one
        /// last.
        /// </summary>
        private void AddCircleToMap()
        {
            RemoveCircleFromMap();
            if (_map == null)
            {
                return;
            }
            
            LatLng circlePosition = new LatLng(CurrentLocation.Latitude, CurrentLocation.Longitude);
            _outerCircle = _map.AddGroundOverlay(GetOuterCircleOptions());
            // The cached options may hold an older location, so each overlay is moved to the
            // current one after it is added.
            _outerCircle.Position = circlePosition;
            _centralCircle = _map.AddGroundOverlay(GetCentralCircleOptions());
            _centralCircle.Position = circlePosition;
            _innerCircle = _map.AddGroundOverlay(GetInnerCircleOptions());
            _innerCircle.Position = circlePosition;

            AnimateOuterCircle();
            AnimateInnerCircle();
        }

        /// <summary>
        /// Unhooks each update handler before cancelling the animator, so no late update touches an
        /// overlay that is being removed. The overlay fields keep their removed objects, which the
        /// update handlers can still see.
        /// </summary>
        private void RemoveCircleFromMap()
        {
            if (_innerAnimation != null)
            {
                _innerAnimation.Update -= InnerAnimationOnUpdate;
                _innerAnimation.Cancel();
                _innerAnimation.Dispose();
                _innerAnimation = null;
            }

            if (_outerAnimation != null)
            {
                _outerAnimation.Update -= OuterAnimationOnUpdate;
                _outerAnimation.Cancel();
                _outerAnimation.Dispose();
                _outerAnimation = null;
            }
            
            _innerCircle?.Remove();
            _centralCircle?.Remove();
            _outerCircle?.Remove();
        }

        private GroundOverlayOptions GetInnerCircleOptions()
        {
            // Options are built once and cached, together with the position. Later calls reuse the
            // first CurrentLocation; AddCircleToMap moves each overlay to the current location.
            if (_innerCircleOptions != null)
            {
                return _innerCircleOptions;
            }
            
            // The oval bitmap is 14 dp across. The 28 passed to Position is the overlay's starting
            // width in meters, which the first animation update replaces.
            int circleDimension = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 14, Context.Resources.DisplayMetrics);
            GradientDrawable markerImg = new GradientDrawable();
            markerImg.SetShape(ShapeType.Oval);
            markerImg.SetSize(circleDimension, circleDimension);
            markerImg.SetColor(SharedThemeManager.LightTheme.BrandAlternate.ToDroidColor());

            var bMarker = Bitmap.CreateBitmap(markerImg.IntrinsicWidth, markerImg.IntrinsicHeight, Bitmap.Config.Argb8888);
            Canvas bmarkerCanvas = new Canvas(bMarker);

            const int dimension = 28;
            markerImg.SetBounds(0, 0, bmarkerCanvas.Width, bmarkerCanvas.Height);
            markerImg.Draw(bmarkerCanvas);

            _innerCircleOptions = new GroundOverlayOptions();
            _innerCircleOptions.Position(new LatLng(CurrentLocation.Latitude, CurrentLocation.Longitude), dimension);
            _innerCircleOptions.InvokeImage(BitmapDescriptorFactory.FromBitmap(bMarker));
            
            return _innerCircleOptions;
        }

        private GroundOverlayOptions GetCentralCircleOptions()
        {
            if (_centralCircleOptions != null)
            {
                return _centralCircleOptions;
            }
            
            // The central disc uses the theme's Background color with a 20-dp bitmap. Its 40-meter
            // width is replaced on each inner-animation update.
            int circleDimension = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 20, Context.Resources.DisplayMetrics);
            GradientDrawable markerImg = new GradientDrawable();
            markerImg.SetShape(ShapeType.Oval);
            markerImg.SetSize(circleDimension, circleDimension);
            markerImg.SetColor(SharedThemeManager.LightTheme.Background.ToDroidColor());

            var bMarker = Bitmap.CreateBitmap(markerImg.IntrinsicWidth, markerImg.IntrinsicHeight, Bitmap.Config.Argb8888);
            Canvas bmarkerCanvas = new Canvas(bMarker);

            const int dimension = 40;
            markerImg.SetBounds(0, 0, bmarkerCanvas.Width, bmarkerCanvas.Height);
            markerImg.Draw(bmarkerCanvas);

            _centralCircleOptions = new GroundOverlayOptions();
            _centralCircleOptions.Position(new LatLng(CurrentLocation.Latitude, CurrentLocation.Longitude), dimension);
            _centralCircleOptions.InvokeImage(BitmapDescriptorFactory.FromBitmap(bMarker));
            
            return _centralCircleOptions;
        }

        private GroundOverlayOptions GetOuterCircleOptions()
        {
            if (_outerCircleOptions != null)
            {
                return _outerCircleOptions;
            }
            
            // A 100-dp disc with a 5-pixel transparent stroke. Its 200-meter starting width is
            // replaced on the first outer-animation update.
            int circleDimension = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 100, Context.Resources.DisplayMetrics);
            GradientDrawable markerImg = new GradientDrawable();
            markerImg.SetShape(ShapeType.Oval);
            markerImg.SetSize(circleDimension, circleDimension);
            markerImg.SetColor(SharedThemeManager.LightTheme.BrandAlternate.ToDroidColor());
            markerImg.SetStroke(5, Color.Transparent);

            var bMarker = Bitmap.CreateBitmap(markerImg.IntrinsicWidth, markerImg.IntrinsicHeight, Bitmap.Config.Argb8888);
            Canvas bmarkerCanvas = new Canvas(bMarker);

            const int dimension = 200;
            markerImg.SetBounds(0, 0, bmarkerCanvas.Width, bmarkerCanvas.Height);
            markerImg.Draw(bmarkerCanvas);

            _outerCircleOptions = new GroundOverlayOptions();
            _outerCircleOptions.Position(new LatLng(CurrentLocation.Latitude, CurrentLocation.Longitude), dimension);
            _outerCircleOptions.InvokeImage(BitmapDescriptorFactory.FromBitmap(bMarker));
            
            return _outerCircleOptions;
        }

        /// <summary>
        /// The value moves from 140 to 140 to 100, so it holds at 140 for the first half of each
        /// 1500 ms pass and then shrinks. Reverse mode plays the pass back, giving a steady pulse.
        /// </summary>
        private void AnimateInnerCircle()
        {
            _innerAnimation = ValueAnimator.OfFloat(140, 140, 100);
            _innerAnimation.RepeatCount = ValueAnimator.Infinite;
            _innerAnimation.RepeatMode = ValueAnimatorRepeatMode.Reverse;
            _innerAnimation.SetDuration(1500);
            _innerAnimation.SetInterpolator(new AccelerateDecelerateInterpolator());
            _innerAnimation.Update += InnerAnimationOnUpdate;
            _innerAnimation.Start();
        }

        /// <summary>
        /// Grows from 0 to 100 over 3000 ms and restarts from 0, so the outer ring repeatedly
        /// expands from the center.
        /// </summary>
        private void AnimateOuterCircle()
        {
            _outerAnimation = ValueAnimator.OfFloat(0, 100);
            _outerAnimation.RepeatCount = ValueAnimator.Infinite;
            _outerAnimation.RepeatMode = ValueAnimatorRepeatMode.Restart;
            _outerAnimation.SetDuration(3000);
            _outerAnimation.SetInterpolator(new AccelerateDecelerateInterpolator());
            _outerAnimation.Update += OuterAnimationOnUpdate;
            _outerAnimation.Start();
        }

        /// <summary>
        /// Example: at 140 the inner disc gets size 14 and transparency 0 (opaque). At 100 it gets
        /// size 10 and transparency about 0.29. The central disc is rescaled at a fixed 20 on each
        /// tick, so it follows zoom changes.
        /// </summary>
        private void InnerAnimationOnUpdate(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
        {
            if (_innerCircle == null)
            {
                return;
            }

            _innerCircle.SetDimensions(CalculateCircleRadiusMeterForMapCircle((float)_innerAnimation.AnimatedValue/ 10, _innerCircle.Position.Latitude,  _currentPosition?.Zoom ?? DefaultZoom));
            _centralCircle.SetDimensions(CalculateCircleRadiusMeterForMapCircle(20, _centralCircle.Position.Latitude,  _currentPosition?.Zoom ?? DefaultZoom));
            _innerCircle.Transparency = 1f - (((float)_innerAnimation.AnimatedValue) / 140f);
        }

        /// <summary>
        /// Example: at 50 the ring gets size 50 and transparency 0.5. At 100 it is fully
        /// transparent just before the restart, so the jump back to 0 is not visible.
        /// </summary>
        private void OuterAnimationOnUpdate(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
        {
            if (_outerCircle == null)
            {
                return;
            }
            
            _outerCircle.SetDimensions(CalculateCircleRadiusMeterForMapCircle((float)_outerAnimation.AnimatedValue, _outerCircle.Position.Latitude,  _currentPosition?.Zoom ?? DefaultZoom));
            _outerCircle.Transparency =  ((float)_outerAnimation.AnimatedValue) / 100f;
        }

        /// <summary>
        /// Multiplies the target size by |cos(latitude)| and by 156000 / 2^zoom. The constant
        /// 0.01745… is π/180, so the cosine receives radians. Example: at latitude 0 and zoom 16,
        /// 156000 / 65536 ≈ 2.38, so 14 gives about 33.3. At latitude 60 the cosine is 0.5, giving
        /// about 16.7. The result is used as an overlay width.
        /// </summary>
        private float CalculateCircleRadiusMeterForMapCircle(float targetRadiusDip, double circleCenterLatitude, float currentMapZoom)
        {
            return (float) (Math.Abs(Math.Cos(0.017453292519943295 * circleCenterLatitude))* 156000 / (Math.Pow(2, currentMapZoom)) * targetRadiusDip);
        }

        /// <summary>
        /// Stops both infinite animators and removes the overlays before the base view is disposed,
        /// so no update handler keeps running against this view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            RemoveCircleFromMap();
            base.Dispose(disposing);
        }
    }
}
