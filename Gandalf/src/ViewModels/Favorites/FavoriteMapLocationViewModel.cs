/*
 * Backs the map section of one favorite's detail screen: a switch that attaches a circular
 * geofence region to the favorite or removes it, the dialogs that guard that switch, and a map
 * pointer region built from either the favorite's stored coordinates or a fresh position fix. The
 * MapSwitchState setter does most of the work; its dialog buttons call back into
 * FavoriteKeepRegion, FavoriteDeleteRegion or TransferRegion, which in turn set the switch or the
 * favorites again. SetCurrentRegion and the location-manager event overrides keep CurrentRegion
 * and GPSAvailableOverlay in step, listening for position updates until a fix arrives.
 * StoreCurrentGeoLocation and StartMonitoringRegion then copy the region to the favorite and to
 * the location manager, and both do nothing unless the switch is on and a region exists.
 */
using Common.Logging;
using Gandalf.Classes;
using Gandalf.Extensions;
using Gandalf.Favorites;
using Gandalf.Location;
using Gandalf.Managers.CallManager;
using Model;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Plugin.Geofence.Abstractions;
using Plugin.Geolocator.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Gandalf.ViewModels.Favorites
{
    public class FavoriteMapLocationViewModel : MapLocationViewModel
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<FavoriteMapLocationViewModel>();
        private readonly IHearingModel _hearingModel;
        private readonly Persistence.IPersistenceManager _persistenceManager;

        /// <summary>
        /// Backing field for DimmMap; it is set from the favorite's LocationEnabled flag after each
        /// committed switch change and when the view is created.
        /// </summary>
        private bool _dimmMap;
        /// <summary>
        /// Backing field for ShowUserLocation; its setter keeps it false whenever the favorite
        /// already has a stored position.
        /// </summary>
        private bool _showUserLocation;

        /// <summary>
        /// Null until SetCurrentRegion or a position event builds it from a coordinate pair; code
        /// that reads it (conflict check, store, monitor) depends on that having happened.
        /// </summary>
        private GeofenceCircularRegion _currentRegion;

        public FavoriteMapLocationViewModel(ILocationManager locationManager, FavoriteViewModel favoritesViewModel, IHearingModel hearingModel, Persistence.IPersistenceManager persistenceManager, ICrossPlatformPermissions crossPlatformPermissions) : base(hearingModel, locationManager, crossPlatformPermissions)
        {
            // Only the constructor checks for null; Favoritemodel has a public setter, so a later
            // assignment is not checked.
            Favoritemodel = favoritesViewModel ?? throw new ArgumentNullException(nameof(favoritesViewModel));
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));

            // The alert starts hidden with empty text; SetAlertView, driven by
            // GPSAvailableOverlay, toggles it later.
            AlertLabelViewModel = new AlertLabelViewModel
            {
                Text = new StringsIds(),
                ShowAlertView = false,
                AnimatedAlertViewModel = new AnimatedAlertViewModel()
            };
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            // The map starts dimmed exactly when the favorite already has location enabled.
            this.DimmMap = this.Favoritemodel.LocationEnabled;
        }

        /// <summary>
        /// Gets or sets the favoritemodel.
        /// </summary>
        /// <value>The favoritemodel.</value>
        public FavoriteViewModel Favoritemodel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="FavoriteDetailsMapViewModel"/> map switch state.
        /// </summary>
        /// <value>
        ///   <c>true</c> if map switch state; otherwise, <c>false</c>.
        /// </value>
        public bool MapSwitchState
        {
            // The switch keeps no state of its own: it reads and writes the favorite's
            // LocationEnabled flag, so a change to that flag anywhere shows up here.
            get { return Favoritemodel.LocationEnabled; }
            set
            {
                // The mix-in guard runs only for a real change, so setting the current value again
                // never shows the dialog.
                if (value != Favoritemodel.LocationEnabled)
                {
                    // Dependency for _hearingModel getting set in constructor
                    HIMixInState mixInStateLeft = _hearingModel.CurrentHearingSystem.HILeft.MixInState;
                    HIMixInState mixInStateRight = _hearingModel.CurrentHearingSystem.HIRight.MixInState;
                    // If either side's mix-in is anything but Off, the change is refused. The
                    // property-changed event fires with the old value so the view's switch snaps
                    // back, and the dialog body depends on whether a phone call is active.
                    if (mixInStateLeft != HIMixInState.Off || mixInStateRight != HIMixInState.Off)
                    {
                        this.RaisePropertyChanged(() => MapSwitchState);

                        // Dependency for call manager getting set in MainManager and a cycle in dependency chain.
                        ICallManager callManager = Mvx.GetSingleton<ICallManager>();
                        DialogViewModel.ShowDialog(new StringsIds("FavoriteDetailsLocationNotAvailableTitle"),
                            callManager.IsInCall
                                ? new StringsIds("FavoriteDetailsLocationNotAvailablePhoneCallBody")
                                : new StringsIds("FavoriteDetailsLocationNotAvailableAudioStreamingBody"),
                            float.NaN, DialogPlacement.NotSet, null, false, null, true, null,
                            GNOrientation.Horizontal, UITestIDs.DialogBoxFavoriteNotAvailable, false);
                        // Leaving here skips the commit at the end, so LocationEnabled and the map
                        // state stay as they were.
                        return;
                    }
                }

                if (value)
                {
                    // Dependency for _persistenceManager getting set in constructor
                    if (!this._persistenceManager.GetUserSettingAsBool("settings.auto.program.change.dialog.shown"))
                    {
                        DialogButtonViewModel okButton = DialogViewModelInitArguments.CreateDefaultButton(
                            new StringsIds("FavoriteDetailsButtonOK"),
                            new MvxCommand(() => { FavoritesAutoUpdate = true; }));

                        DialogButtonViewModel cancelButton = DialogViewModelInitArguments.CreateDefaultButton(
                            new StringsIds("FavoriteDetailsButtonCancel"),
                            new MvxCommand(() => { FavoritesAutoUpdate = false; }));

                        DialogViewModel.ShowDialog(
                            new StringsIds("FavoriteDetailsLocationQueryAutoChangeHeader"),
                            new StringsIds("FavoriteDetailsLocationQueryAutoChange"),
                            new[] { cancelButton, okButton },
                            UITestIDs.DialogBoxFavoriteAutoChange);

                        this._persistenceManager.SetUserSetting("settings.auto.program.change.dialog.shown", true);
                    }

                    // Without a stored position, the proposed place is CurrentRegion, so the code
                    // first checks whether another favorite is already registered nearby.
                    if (!HasPosition)
                    {
                        //Which if any favorite already uses this location?
                        Favorite occupyingFavorite = null;
                        // Dependency for _favoriteManager getting set in MobileSetup
                        IFavoriteManager favoriteManager = Mvx.GetSingleton<IFavoriteManager>();
                        if (favoriteManager.Favorites.Any())
                        {
                            LocationCoordinate thisSelection = new LocationCoordinate
                            {
                                Longitude = this.CurrentRegion.Longitude,
                                Latitude = this.CurrentRegion.Latitude
                            };

                            // The favorite being edited is excluded by Id, so its own old
                            // coordinates can never count as a conflict.
                            foreach (var f in favoriteManager.Favorites.Where(f => f.Id != this.Favoritemodel.Id))
                            {
                                LocationCoordinate location = new LocationCoordinate { Longitude = f.Longitude, Latitude = f.Latitude };
                                // Another favourite within the conflict radius (150 m) counts as occupying the place;
                                // only the first match is used.
                                if (Distance.BetweenTwoLocationsInMeters(location, thisSelection) < Distance.RegionAvoidConflictingRadius)
                                {
                                    occupyingFavorite = f;
                                    break;
                                }
                            }
                        }

                        // OK hands the place over by clearing the other favorite through
                        // TransferRegion. Cancel calls FavoriteKeepRegion(false), which re-enters
                        // this setter with false; because there is no stored position, that clears
                        // MapTag.
                        if (occupyingFavorite != null)
                        {
                            DialogButtonViewModel okButton = DialogViewModelInitArguments.CreateDefaultButton(
                                new StringsIds("FavoriteDetailsButtonOK"), new MvxCommand(() => { this.TransferRegion(occupyingFavorite); }));
                            DialogButtonViewModel cancelButton = DialogViewModelInitArguments.CreateDefaultButton(
                                new StringsIds("FavoriteDetailsButtonCancel"), new MvxCommand(() => { this.FavoriteKeepRegion(false); }));
                            DialogViewModel.ShowDialog(
                                new StringsIds("FavoriteDetailsLocationPlaceTakenHeader"),
                                new StringsIds("FavoriteDetailsLocationPlaceTakenOption"),
                                new[] { okButton, cancelButton }, UITestIDs.DialogBoxFavoriteLocationNotAvailable);
                        }
                    }
                    else
                    {
                        //Store map tag since we still got the location
                        this.MapTag = CurrentRegion;
                    }
                }
                else
                {
                    // Switching off. Without a stored position there is only a temporary tag to
                    // drop; with one, the user must confirm first.
                    if (!HasPosition)
                    {
                        //Delete map tag since we where in transfer mode and didn't really store anything yet
                        this.MapTag = null;
                    }
                    else
                    {
                        //Warn user and see if he wants to delete the map tag
                        DialogButtonViewModel okButton = DialogViewModelInitArguments.CreateDefaultButton(
                            new StringsIds("FavoriteDetailsButtonOK"), new MvxCommand(this.FavoriteDeleteRegion));

                        DialogButtonViewModel cancelButton = DialogViewModelInitArguments.CreateDefaultButton(
                            new StringsIds("FavoriteDetailsButtonCancel"),
                            new MvxCommand(() => FavoriteKeepRegion(true)));

                        DialogViewModel.ShowDialog(
                            new StringsIds("FavoriteDetailsLocationDeleteLocationHeader"),
                            new StringsIds("FavoriteDetailsLocationDeleteLocation"),
                            new[] { okButton, cancelButton }, UITestIDs.DialogBoxAreYouSure);

                        // LocationEnabled stays true until the user confirms. OK runs
                        // FavoriteDeleteRegion; Cancel calls FavoriteKeepRegion(true), which
                        // raises the change so the view's switch turns back on.
                        return;
                    }

                    // Listening restarts so the user's current location can be picked up again for
                    // a new selection.
                    this._locationManager.StartListening();
                }

                // Commit step, reached whenever no dialog returned early. ShowUserLocation is
                // requested as true, but its setter turns that into false when a position is
                // stored. LocationSectionText is raised as well because its text depends on the
                // switch.
                Favoritemodel.LocationEnabled = value;
                DimmMap = Favoritemodel.LocationEnabled;
                ShowUserLocation = true;
                RaisePropertyChanged(() => MapSwitchState);
                RaisePropertyChanged(() => LocationSectionText);
            }
        }

        public bool DimmMap
        {
            get
            {
                return _dimmMap;
            }
            private set
            {
                // SetProperty raises the change only when the value actually differs.
                SetProperty(ref _dimmMap, value, nameof(DimmMap));
            }
        }

        public override bool ShowUserLocation
        {
            get
            {
                return _showUserLocation;
            }
            set
            {
                // Set the user location to false if we have a map tag - tags are per default at user location 
                value = value && !HasPosition;

                SetProperty(ref _showUserLocation, value, nameof(ShowUserLocation));
            }
        }

        public AlertLabelViewModel AlertLabelViewModel { get; }

        /// <summary>
        /// The alert object itself never changes, only its inner flag, so the change is raised by
        /// name to make bindings reread it.
        /// </summary>
        public void SetAlertView(bool status)
        {
            this.AlertLabelViewModel.ShowAlertView = status;
            this.RaisePropertyChanged("AlertLabelViewModel");
        }

        public LabelViewModel LocationSectionText
        {
            get
            {
                // A new label is built on each read, and its text follows the switch: the
                // remove-location caption when on, the add-location caption when off.
                return MapSwitchState ? new LabelViewModel
                {
                    Text = new StringsIds("FavoriteDetailsLabelRemoveLocation"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft
                } : new LabelViewModel { Text = new StringsIds("FavoriteDetailsLabelAddLocation"), FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft };
            }
        }

        public override bool GPSAvailableOverlay
        {
            get
            {
                return base.GPSAvailableOverlay;
            }
            set
            {
                // Every assignment to the overlay also shows or hides the alert, with the alert
                // visible exactly when the overlay value is true.
                base.GPSAvailableOverlay = value;

                this.SetAlertView(value);
            }
        }

        public GeofenceCircularRegion CurrentRegion
        {
            get
            {
                return this._currentRegion;
            }
            set
            {
                SetProperty(ref _currentRegion, value, nameof(CurrentRegion));
            }
        }

        /// <summary>
        /// Inits the switch for this page
        /// </summary>
        public void InitSwitch()
        {
            // if we have geoposition this should always be true
            // but since we don't we need to check use other methods
            MapSwitchState = HasPosition || DimmMap;
        }

        /// <summary>
        /// Stores the current geo location.
        /// </summary>
        public void StoreCurrentGeoLocation()
        {
            // MapState is copied along with the coordinates, so the favorite also keeps how the
            // map was shown.
            if (MapSwitchState && CurrentRegion != null)
            {
                Favoritemodel.MapState = MapState;
                Favoritemodel.Longitude = CurrentRegion.Longitude;
                Favoritemodel.Latitude = CurrentRegion.Latitude;
            }
        }

        /// <summary>
        /// Starts the monitoring favorite region.
        /// </summary>
        public void StartMonitoringRegion(Favorite favorite)
        {
            if (MapSwitchState && CurrentRegion != null)
            {
                // The region Id is overwritten with the favorite's Id string. That is the same key
                // FavoriteDeleteRegion and TransferRegion pass to StopMonitoring, so those calls
                // find this region.
                CurrentRegion.Id = favorite.Id.ToString();

                _locationManager.StartMonitoringRegion(CurrentRegion);
            }
        }

        public bool HasPosition
        {
            get
            {
                // Comes straight from the favorite's model; nothing here caches it.
                return Favoritemodel.Model.HasPosition;
            }
        }

        /// <summary>
        /// The order matters: listening starts first, permissions are refreshed next because that
        /// can change GPSAvailableOverlay, and the overlay is only read after that to decide
        /// whether a region can be built.
        /// </summary>
        public async Task SetCurrentRegion()
        {
            Logger.Trace("StartListening");
            // Listening is needed only when there is no stored coordinate to fall back on and the
            // GPS is reported available.
            if (!this.HasPosition && this.GPSAvailableOverlay)
            {
                this._locationManager.StartListening();
            }

            this.ShowUserLocation = true;

            await this.UpdateLocationPermissionsAsync();

            if (this.GPSAvailableOverlay)
            {
                //event will be called first if we have been granted of we call it manually
                if (this.HasPosition)
                {
                    // With a stored position, the region is rebuilt from the favorite's saved
                    // coordinates rather than from the device.
                    CurrentRegion = _locationManager.CreateGeoFenceregion(Favoritemodel.Id, Favoritemodel.Latitude, Favoritemodel.Longitude);
                }
                else
                {
                    // The pattern match covers a null or non-Position result, and in that case
                    // CurrentRegion keeps its previous value.
                    if ((await this._locationManager.GetPosAsync()) is Position p)
                    {
                        CurrentRegion = _locationManager.CreateGeoFenceregion(Favoritemodel.Id, p.Latitude, p.Longitude);
                    }
                }
            }
        }

        public bool FavoritesAutoUpdate
        {
            // The setting is stored separately for demo and normal mode, and only a value equal to
            // true reads as enabled.
            get { return this._persistenceManager.GetFavoritesAutoUpdate(this._hearingModel.DemoMode) == true; }
            set { this._persistenceManager.SetFavoritesAutoUpdate(value, this._hearingModel.DemoMode); }
        }

        private void FavoriteKeepRegion(bool value)
        {
            // This goes back through the MapSwitchState setter with all its checks. The extra
            // raise refreshes the view even when the setter returns early without raising.
            MapSwitchState = value;
            this.RaisePropertyChanged(() => MapSwitchState);
        }

        private void FavoriteDeleteRegion()
        {
            // new double() is 0.0, so the coordinates are reset to 0, 0 rather than to a separate
            // 'no value' marker.
            Favoritemodel.Longitude = new double();
            Favoritemodel.Latitude = new double();
            MapTag = null;
            this._locationManager.StopMonitoring(Favoritemodel.Id.ToString());

            Favoritemodel.LocationEnabled = false;
            DimmMap = Favoritemodel.LocationEnabled;
            // With LocationEnabled now false this requests true, and the ShowUserLocation setter
            // still filters that through HasPosition.
            ShowUserLocation = !Favoritemodel.LocationEnabled;
            this.RaisePropertyChanged(() => MapSwitchState);
        }

        /// <summary>
        /// Only the other favorite is cleared and saved here: its monitoring stops, its coordinates
        /// reset to 0, 0 and its location is disabled. This favorite's own flag is set by the
        /// switch setter, which continues to its commit after showing the dialog.
        /// </summary>
        private void TransferRegion(Favorite occupyingFavorite)
        {
            this._locationManager.StopMonitoring(occupyingFavorite.Id.ToString());
            occupyingFavorite.Longitude = new double();
            occupyingFavorite.Latitude = new double();
            occupyingFavorite.LocationEnabled = false;
            // Dependency for _favoriteManager getting set in MobileSetup
            Gandalf.Favorites.FavoriteManager favoriteManager = Mvx.GetSingleton<Gandalf.Favorites.FavoriteManager>();
            favoriteManager.UpdateFavorite(occupyingFavorite);
        }

        protected override void LocationManager_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            //store new position
            base.LocationManager_PositionChanged(sender, e);

            //if we do not have a position we create a temporary GeofenceRegion
            //which is also used as a pointer on the map
            if (IsConnected)
            {
                // A temporary region is built only when nothing is stored, so a saved tag is never
                // moved by live updates; it also serves as the map pointer.
                if (!HasPosition)
                {
                    // With a stored position the live fix is ignored here; listening still stops
                    // below, so at most one fix per connected session is used.
                    CurrentRegion = _locationManager.CreateGeoFenceregion(Favoritemodel.Id, e.Position.Latitude, e.Position.Longitude);
                }

                //gotcha we have the position
                _locationManager.StopListening();
            }
        }

        protected override void LocationManager_ConnectionChanged(object sender, Gandalf.Location.ConnectivityChangedEventArgs e)
        {
            base.LocationManager_ConnectionChanged(sender, e);

            // Connectivity drives the overlay, and through its setter the alert; after a
            // reconnect, listening resumes to get a new fix.
            GPSAvailableOverlay = e.IsConnected;

            if (GPSAvailableOverlay)
            {
                _locationManager.StartListening();
            }
        }

        protected override void Listener_LocationChanged(object sender, LocationChangedEventArgs e)
        {
            // The overlay follows whether the listener delivered a location: a null location
            // counts as unavailable.
            GPSAvailableOverlay = e.Location != null;
        }

        protected override void Listener_OnErrorChanged(object sender, ErrorChangedEventArgs e)
        {
            // Any listener error hides the overlay and shows nothing else.
            GPSAvailableOverlay = false;
        }
    }
}
