/*
 * Backs a map screen that shows a location, keeps a flag telling whether a device location is
 * available and runs the "LocationAlways" permission check. The constructor builds the labels, the
 * map/satellite segmented control and the settings button. ViewCreated then subscribes to
 * location-manager, permission and segment events and starts an asynchronous permission check. The
 * permission result sets the overlay texts and, when granted and connected, fetches the current
 * position. Location events keep updating GPSAvailableOverlay and CurrentPosition afterwards, and
 * Dispose stops listening and detaches the handlers that ViewCreated attached.
 */
using System;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.Location;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Finder;
using Model;
using MvvmCross.Core.ViewModels;
using Plugin.Geofence.Abstractions;
using Plugin.Geolocator.Abstractions;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

namespace Gandalf.ViewModels.Favorites
{
    /// <summary>
    /// Disposable because ViewCreated attaches handlers to long-lived location and permission
    /// sources; Dispose is the matching step that detaches them.
    /// </summary>
    public class MapLocationViewModel : MvxViewModel, IDisposable
    {
        #region --- readonly ---

        /// <summary>
        /// Read only by GetTimeString, which uses it to match a pressed marker to the left or right
        /// instrument.
        /// </summary>
        readonly IHearingModel _hearingModel;

        protected readonly ILocationManager _locationManager;

        readonly ICrossPlatformPermissions _crossPlatformPermissions;

        /// <summary>
        /// One command shared by the overlay's settings button and the permission dialog's settings
        /// button; both open the app settings.
        /// </summary>
        protected readonly IMvxCommand _openAppSettings;
        #endregion

        #region --- bool ---

        /// <summary>
        /// Keeps a second permission dialog from opening while one is shown; set when the dialog
        /// opens and cleared in its completion handler.
        /// </summary>
        bool _showingLocationPermissionsWarning;

        /// <summary>
        /// Gates the permission request for the Unknown status; switching it to true also re-runs
        /// the permission check.
        /// </summary>
        bool _canShowLocationPermissions;

        #endregion

        #region --- private attributes ---

        Position _currentPosition;

        MapState _mapState;

        LabelViewModel _locationLastSeenLabelModel;

        LabelViewModel _locationAddressLabelModel;

        SegmentedViewModel _locationSegmentedViewModel;

        bool _showUserLocation;

        GeofenceCircularRegion _mapTag;

        GNColor _segmentedControlColor;

        /// <summary>
        /// Starts true, so the flag reads as available until the first permission check or location
        /// event says otherwise.
        /// </summary>
        private bool _gpsAvailableOverlay = true;

        GNColor _locationAddressLabelBackgroundColor;

        GNColor _segmentedControlBackgroundColor;

        GNColor _mapUserLocationColor;

        /// <summary>
        /// Kept in fields so that labels rebuilt later in GetLastSeenLabelText and
        /// UpdateLocationAddressLabel keep the same font styles.
        /// </summary>
        FontStyle _locationLastSeenLabelFontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft;

        FontStyle _locationAddressLabelFontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered;
        #endregion

        public StringsIds SegmentedControlMapLabel { get; } = new StringsIds("FinderMapButtonMap");

        public StringsIds SegmentedControlSatelliteLabel { get; } = new StringsIds("FinderMapButtonSatellite");

        #region --- constructor ---

        public MapLocationViewModel(IHearingModel hearingModel, ILocationManager locationManager, ICrossPlatformPermissions crossPlatformPermissions)
        {
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            _crossPlatformPermissions = crossPlatformPermissions ?? throw new ArgumentNullException(nameof(crossPlatformPermissions));

            _openAppSettings = new MvxCommand(() => _crossPlatformPermissions.OpenAppSettings());

            SegmentedControlColor = SharedThemeManager.LightTheme.BrandAlternate;
            MapUserLocationColor = SharedThemeManager.LightTheme.BrandAlternate;
            LocationLastSeenLabelModel = new LabelViewModel { Text = new StringsIds(), FontStyle = _locationLastSeenLabelFontStyle };
            LocationAddressLabelModel = new LabelViewModel { Text = new StringsIds(), FontStyle = _locationAddressLabelFontStyle };

            LocationAddressLabelBackgroundColor = SharedThemeManager.LightTheme.BackgroundDialog;
            SegmentedControlBackgroundColor = SharedThemeManager.LightTheme.SliderTrack;

            // Index 0 is the map segment and index 1 is satellite; the selected index reaches
            // MapState through SelectedSegment, so this order decides which map state each segment
            // picks.
            LocationSegmentedViewModel = new SegmentedViewModel(new[] { new SegmentViewModel(SegmentedControlMapLabel, null),
                                                                new SegmentViewModel(SegmentedControlSatelliteLabel, null) })
            {
                // Index 0 lines up with _mapState, which starts at its enum's zero value.
                SelectedIndex = 0,
                TintColor = SegmentedControlColor,
                BackColor = SharedThemeManager.LightTheme.Background,
                UseArrow = false,
                Visible = true,
            };

            GPSAvailableOverlayTextHeader = new LabelViewModel { Text = new StringsIds("FavoriteDetailsLocationNoGPS"), FontStyle = SharedThemeManager.LightTheme.FontStyles.HeaderCenter };
            GPSAvailableOverlayText = new LabelViewModel { Text = new StringsIds("FavoriteDetailsLocationNoGPSOptions"), FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft };
            GPSAvailableOverlaySettingsButton = ButtonViewModelFactory.CreateBorderedButton(string.Empty, new StringsIds("ErrorGettingGoToSettingsButtonText"), _openAppSettings, ColorStyles.Dark);
        }
        #endregion

        /// <summary>
        /// Passes false, so finalization only stops listening and leaves the event subscriptions
        /// alone.
        /// </summary>
        ~MapLocationViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// StopListening runs on both paths; handlers are removed only on an explicit Dispose call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _locationManager.StopListening();

            if (disposing)
            {
                _locationManager.PositionChanged -= LocationManager_PositionChanged;
                _locationManager.LocationChanged -= Listener_LocationChanged;
                _locationManager.ErrorChanged -= Listener_OnErrorChanged;
                _locationManager.ConnectionChangedChanged -= LocationManager_ConnectionChanged;

                _crossPlatformPermissions.OnLocationPermissionsChanged -= OnLocationPermissionsChanged;

                LocationSegmentedViewModel.SelectedIndexChanged -= LocationSegmentedViewModel_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Subscriptions made here are removed in Dispose, so each created view should be matched
        /// by one Dispose.
        /// </summary>
        public override void ViewCreated()
        {
            base.ViewCreated();

            _locationManager.ConnectionChangedChanged += LocationManager_ConnectionChanged;
            _locationManager.LocationChanged += Listener_LocationChanged;
            _locationManager.ErrorChanged += Listener_OnErrorChanged;
            
            _locationManager.PositionChanged += LocationManager_PositionChanged;
            
            _crossPlatformPermissions.OnLocationPermissionsChanged += OnLocationPermissionsChanged;
            LocationSegmentedViewModel.SelectedIndexChanged += LocationSegmentedViewModel_SelectedIndexChanged;

            // The returned task is not awaited, so ViewCreated returns before the permission
            // status is known and applies it later.
            UpdateLocationPermissionsAsync();
        }

        /// <summary>
        /// Read from the location manager on every access rather than cached, so each handler sees
        /// the current state.
        /// </summary>
        public bool IsConnected => _locationManager.IsConnected;

        /// <summary>
        /// Integer view of MapState for the segmented control; values that are not defined MapState
        /// members are ignored, so MapState keeps its old value.
        /// </summary>
        public int SelectedSegment
        {
            get { return (int)MapState; }
            set
            {
                if (Enum.IsDefined(typeof(MapState), value))
                {
                    MapState = (MapState)value;
                }
            }
        }

        public bool CanShowLocationPermissions
        {
            get { return _canShowLocationPermissions; }
            set
            {
                // SetProperty returns false when the value is unchanged, so setting true twice
                // triggers only one permission check.
                if (SetProperty(ref _canShowLocationPermissions, value) && value)
                {
                    UpdateLocationPermissionsAsync();
                }
            }
        }

        public Position CurrentPosition
        {
            get { return _currentPosition; }
            set { SetProperty(ref _currentPosition, value); }
        }

        public MapState MapState
        {
            get { return _mapState; }
            set
            {
                if (SetProperty(ref _mapState, value))
                {
                    // Both properties share one backing field, so bindings on the integer view
                    // must be told to refresh as well.
                    RaisePropertyChanged(nameof(SelectedSegment));
                }
            }
        }

        public virtual bool GPSAvailableOverlay
        {
            get { return _gpsAvailableOverlay; }
            set { SetProperty(ref _gpsAvailableOverlay, value); }
        }

        public LabelViewModel GPSAvailableOverlayTextHeader { get; }

        public LabelViewModel GPSAvailableOverlayText { get; }

        public ButtonViewModel GPSAvailableOverlaySettingsButton { get; }

        public LabelViewModel LocationLastSeenLabelModel
        {
            get { return _locationLastSeenLabelModel; }
            set { SetProperty(ref _locationLastSeenLabelModel, value); }
        }

        public LabelViewModel LocationAddressLabelModel
        {
            get { return _locationAddressLabelModel; }
            set { SetProperty(ref _locationAddressLabelModel, value); }
        }

        public SegmentedViewModel LocationSegmentedViewModel
        {
            get { return _locationSegmentedViewModel; }
            set { SetProperty(ref _locationSegmentedViewModel, value); }
        }

        public virtual bool ShowUserLocation
        {
            get { return _showUserLocation; }
            set { SetProperty(ref _showUserLocation, value); }
        }

        public GeofenceCircularRegion MapTag
        {
            get { return _mapTag; }
            set { SetProperty(ref _mapTag, value); }
        }

        public GNColor SegmentedControlColor
        {
            get { return _segmentedControlColor; }
            set { SetProperty(ref _segmentedControlColor, value); }
        }

        public GNColor LocationAddressLabelBackgroundColor
        {
            get { return _locationAddressLabelBackgroundColor; }
            set { SetProperty(ref _locationAddressLabelBackgroundColor, value); }
        }

        public GNColor SegmentedControlBackgroundColor
        {
            get { return _segmentedControlBackgroundColor; }
            set { SetProperty(ref _segmentedControlBackgroundColor, value); }
        }

        public GNColor MapUserLocationColor
        {
            get { return _mapUserLocationColor; }
            set { SetProperty(ref _mapUserLocationColor, value); }
        }

        #region --- events ---

        protected virtual void OnLocationPermissionsChanged(object sender, PermissionsChangedEventArgs e)
        {
            // The event args supply the new LocationAlways status, which goes through the same
            // path as the initial check.
            UpdateLocationPermissions(e.LocationAlways());
        }

        protected virtual void LocationManager_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            // A position change does not update CurrentPosition here; it only refreshes the flag
            // from the manager's connection state.
            GPSAvailableOverlay = IsConnected;
        }

        protected virtual void LocationManager_ConnectionChanged(object sender, ConnectivityChangedEventArgs e)
        {
            GPSAvailableOverlay = e.IsConnected;
            // The position is copied only when connected and a location is present; otherwise
            // CurrentPosition keeps its last value.
            if (e.Location != null && GPSAvailableOverlay)
            {
                CurrentPosition = new Position
                {
                    Latitude = e.Location.Latitude,
                    Longitude = e.Location.Longitude
                };
            }
        }

        protected virtual void Listener_LocationChanged(object sender, LocationChangedEventArgs e)
        {
            // A null location clears the flag, and any non-null location sets it.
            GPSAvailableOverlay = e.Location != null;
        }

        protected virtual void Listener_OnErrorChanged(object sender, ErrorChangedEventArgs e)
        {
            // Every reported error clears the flag, whatever the error is.
            GPSAvailableOverlay = false;
        }

        private void LocationSegmentedViewModel_SelectedIndexChanged(object sender, EventArgs e)
        {
            SegmentedViewModel segmented = sender as SegmentedViewModel;
            // Goes through SelectedSegment, so an index outside MapState's defined values is
            // dropped.
            SelectedSegment = segmented.SelectedIndex;
        }

        #endregion

        /// <summary>
        /// Sets current position if GPS is available otherwise it sets currentPosition  to null.
        /// </summary>
        public async Task SetCurrentPosition()
        {
            // The user location is shown on both branches, whether or not a position is obtained.
            ShowUserLocation = true;
            if (IsConnected)
            {
                // Listening starts before the position is read, so location events begin to
                // arrive.
                _locationManager.StartListening();
                // Set true in advance and cleared below if GetPosAsync returns null.
                GPSAvailableOverlay = true;
                CurrentPosition = await _locationManager.GetPosAsync();
                if (CurrentPosition == null)
                {
                    GPSAvailableOverlay = false;
                }
            }
            else
            {
                GPSAvailableOverlay = false;
                // With no connection the old position is cleared rather than kept.
                CurrentPosition = null;
            }
        }

        /// <summary>
        /// Checks for default position, current position: latitude 00,000,000 longitude 00,000,000
        /// </summary>
        /// <param name="latitude">latitude.</param>
        /// <param name="longitude">longitude.</param>
        /// <returns>True if it is default location.</returns>
        public bool IsDefaultLocation(double latitude, double longitude)
        {
            // double.Epsilon is the smallest positive double, so only exactly 0 (or -0) counts; a
            // latitude of 1e-300 already returns false.
            return Math.Abs(latitude - 0d) < double.Epsilon && Math.Abs(longitude - 0d) < double.Epsilon;
        }

        #region --- label handling ---

        /// <summary>
        /// Differs between both hearing instruments.
        /// </summary>
        public string GetTimeString(HiAnnotationModel pressedMarkerData)
        {
            // The marker Title is matched against the instruments' Side names, left first. A
            // matched connected instrument gives "just now" by passing DateTime.Now. A matched
            // disconnected one uses the marker's PastTime. With no match, "just now" needs both
            // instruments connected, and without a hearing system PastTime is always used.
            if (_hearingModel != null && _hearingModel.CurrentHearingSystem != null)
            {
                if (_hearingModel.CurrentHearingSystem.HILeft != null && _hearingModel.CurrentHearingSystem.HILeft.Side.ToString().Equals(pressedMarkerData.Title))
                {
                    if (_hearingModel.CurrentHearingSystem.HILeft.State == HearingInstrumentState.Connected)
                    {
                        // DateTime.Now gives a difference of about zero, so the formatter falls
                        // through to its just-now string.
                        return GetHumanReadableTimeDifferenceFromNow(DateTime.Now);
                    }
                    else
                    {
                        return GetHumanReadableTimeDifferenceFromNow(pressedMarkerData.PastTime);
                    }
                }
                else if (_hearingModel.CurrentHearingSystem.HIRight != null && _hearingModel.CurrentHearingSystem.HIRight.Side.ToString().Equals(pressedMarkerData.Title))
                {
                    if (_hearingModel.CurrentHearingSystem.HIRight.State == HearingInstrumentState.Connected)
                    {
                        return GetHumanReadableTimeDifferenceFromNow(DateTime.Now);
                    }
                    else
                    {
                        return GetHumanReadableTimeDifferenceFromNow(pressedMarkerData.PastTime);
                    }
                }
                else if (_hearingModel.CurrentHearingSystem.HILeft != null && _hearingModel.CurrentHearingSystem.HIRight != null)
                {
                    IHearingInstrument left = _hearingModel.CurrentHearingSystem.HILeft;
                    IHearingInstrument right = _hearingModel.CurrentHearingSystem.HIRight;

                    if (left.State == HearingInstrumentState.Connected && right.State == HearingInstrumentState.Connected)
                    {
                        return GetHumanReadableTimeDifferenceFromNow(DateTime.Now);
                    }
                    else
                    {
                        return GetHumanReadableTimeDifferenceFromNow(pressedMarkerData.PastTime);
                    }
                }
                else
                {
                    return GetHumanReadableTimeDifferenceFromNow(pressedMarkerData.PastTime);
                }
            }

            return GetHumanReadableTimeDifferenceFromNow(pressedMarkerData.PastTime);
        }

        public string GetHumanReadableTimeDifferenceFromNow(DateTime pastTime)
        {
            string timeString;
            // A pastTime in the future gives a negative difference, every count is then at most
            // zero, and the result is the just-now string.
            TimeSpan diff = DateTime.Now.Subtract(pastTime);

            // A month is taken as 30 days and the casts truncate, so 59 days counts as 1 month and
            // 29 days as 0.
            int diffInMonths = (int)(diff.TotalDays / 30);
            int diffInDays = (int)diff.TotalDays;
            int diffInHours = (int)diff.TotalHours;
            int diffInMinutes = (int)diff.TotalMinutes;

            // Checked from the largest unit down. For example 45 days gives 1 month and a date; 2
            // days 3 hours gives "2 days"; 90 minutes gives 1 hour; 40 seconds gives just now.
            if (diffInMonths > 0)
            {
                // "D" is the long date pattern of the current culture, appended to the "on"
                // prefix.
                timeString = Resources.Strings.FinderLocationLabelOn + " " + pastTime.ToString("D", System.Globalization.CultureInfo.CurrentCulture);
            }
            else if (diffInDays > 0)
            {
                // The count goes in as the format argument, and a count of exactly 1 picks the
                // singular resource.
                timeString = string.Format(diffInDays == 1 ? Resources.Strings.FinderLocationLabelOneDayAgo : Resources.Strings.FinderLocationLabelDaysAgo, diffInDays);
            }
            else if (diffInHours > 0)
            {
                timeString = string.Format(diffInHours == 1 ? Resources.Strings.FinderLocationLabelOneHourAgo : Resources.Strings.FinderLocationLabelHoursAgo, diffInHours);
            }
            else if (diffInMinutes > 0)
            {
                timeString = string.Format(diffInMinutes == 1 ? Resources.Strings.FinderLocationLabelOneMinuteAgo : Resources.Strings.FinderLocationLabelMinutesAgo, diffInMinutes);
            }
            else
            {
                timeString = Resources.Strings.FinderLocationLabelJustNow;
            }

            return timeString;
        }

        /// <summary>
        /// Sets the label text for the last seen label.
        /// </summary>
        public StringsIds GetLastSeenLabelText(DateTime pastTime, HearingInstrumentState state)
        {
            string lastSeen = Resources.Strings.FinderLocationLabelJustNow;

            // Year 1 is what an unset DateTime holds (DateTime.MinValue), so an instrument with no
            // recorded time keeps the just-now text even when disconnected.
            if (state != HearingInstrumentState.Connected && pastTime.Year != 1)
            {
                lastSeen = GetHumanReadableTimeDifferenceFromNow(pastTime);
            }
            else if (state == HearingInstrumentState.Connected)
            {
                lastSeen = Resources.Strings.FinderLocationLabelJustNow;
            }
            // A new label model replaces the old one, so the property setter raises a change; the
            // text is the last-seen key followed by the time phrase.
            LocationLastSeenLabelModel = new LabelViewModel { Text = new StringsIds("FinderLocationLabelLastSeen") + " " + lastSeen, FontStyle = _locationLastSeenLabelFontStyle };
            return LocationLastSeenLabelModel.Text;
        }

        public void UpdateLocationAddressLabel(StringsIds text)
        {
            // Replaced rather than changed in place, so bindings are notified, and the address
            // font style is kept.
            LocationAddressLabelModel = new LabelViewModel { Text = text, FontStyle = _locationAddressLabelFontStyle };
        }

        #endregion

        #region --- permissions ---

        protected Task RequestLocationPermissionsAsync()
        {
            // Asks for the same LocationAlways level that UpdateLocationPermissionsAsync checks.
            return _crossPlatformPermissions.RequestPermissionAsync(GandalfPermissionEnums.LocationAlways);
        }

        protected async Task UpdateLocationPermissionsAsync()
        {
            // Reads the current status and applies it through the same method that handles
            // permission-change events.
            UpdateLocationPermissions(await _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.LocationAlways));
        }

        protected virtual void UpdateLocationPermissions(PermissionStatus permissionStatus)
        {
            // Without a grant the overlay texts switch to the permission message, the flag is
            // cleared, and the warning path decides whether to request or show a dialog.
            if (permissionStatus != PermissionStatus.Granted)
            {
                GPSAvailableOverlayTextHeader.Text = new StringsIds("FavoriteDetailsLocationLocationPermissionsHeader");
                GPSAvailableOverlayText.Text = new StringsIds("FavoriteDetailsLocationLocationPermissionsBody");
                GPSAvailableOverlay = false;
                CheckLocationPermissionsWarning(permissionStatus);
            }
            else
            {
                // Restores the no-GPS texts, because an earlier denial may have replaced them.
                GPSAvailableOverlayTextHeader.Text = new StringsIds("FavoriteDetailsLocationNoGPS");
                GPSAvailableOverlayText.Text = new StringsIds("FavoriteDetailsLocationNoGPSOptions");
                if (IsConnected)
                {
                    GPSAvailableOverlay = true;
                    // Not awaited, so the position arrives later and its result can still clear
                    // the flag.
                    SetCurrentPosition();
                    // Called with Granted here, which the switch treats as nothing to do.
                    CheckLocationPermissionsWarning(permissionStatus);
                }
                else
                {
                    // Permission alone is not enough; without a connection the flag is cleared and
                    // no position is fetched.
                    GPSAvailableOverlay = false;
                }
            }
        }

        protected void CheckLocationPermissionsWarning(PermissionStatus permissionStatus)
        {
            // Unknown leads to a system request only when CanShowLocationPermissions allows it;
            // every other status except Granted opens the settings dialog.
            switch (permissionStatus)
            {
                case PermissionStatus.Granted:
                    break;
                case PermissionStatus.Unknown:
                    if (CanShowLocationPermissions)
                    {
                        RequestLocationPermissionsAsync();
                    }
                    break;
                default:
                    ShowLocationPermissionsWarning();
                    break;
            }
        }

        protected void ShowLocationPermissionsWarning()
        {
            // Skips the dialog if one is already open, since status updates can arrive more than
            // once.
            if (!_showingLocationPermissionsWarning)
            {
                _showingLocationPermissionsWarning = true;

                var buttons = new[]
                {
                    DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("DialogClose"), null),
                    DialogViewModelInitArguments.CreateBoldButton(new StringsIds("ErrorGettingGoToSettingsButtonText"), _openAppSettings)
                };

                // The completion handler clears the guard, so a later denial can show the dialog
                // again.
                DialogViewModel.ShowDialog(new StringsIds("FavoriteDetailsLocationLocationPermissionsHeader"), new StringsIds("FavoriteDetailsLocationLocationPermissionsBody"), buttons, completionHandler: obj => _showingLocationPermissionsWarning = false);
            }
        }

        #endregion
    }
}
