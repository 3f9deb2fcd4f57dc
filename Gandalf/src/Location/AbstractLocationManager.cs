/*
 * Base class for location handling that forwards geolocator, geofence and connectivity plugin
 * activity as its own events, and reacts to geofence entries by applying the favorite whose
 * coordinates match the entered region. If a region is entered while either hearing instrument is
 * mixing in, or while the app is in background and the connection drops there, the work is put off
 * through two private flags. Property changes on the current hearing system's instruments later
 * check the current position against the monitored regions and finish that work. Subclasses supply
 * the dialog, notification, distance, background check and region creation. The constructor needs
 * the hearing model and persistence singletons to be registered already.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Model;
using Common;
using Common.ErrorHandling;
using Plugin.Geofence.Abstractions;
using MvvmCross.Platform;
using Persistence;
using Gandalf.Extensions;
using Plugin.Geolocator.Abstractions;
using Plugin.Geofence;
using Common.Logging;
using Plugin.Geolocator;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using Gandalf.Classes;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Gandalf.Favorites;
using System.ComponentModel;

namespace Gandalf.Location
{
    public abstract class AbstractLocationManager : ILocationManager
    {
        /// <summary>
        /// Resolved from the container on each handled region entry in GeoRegionStateChanged, and
        /// read again by OnHiPropertyChanged when postponed work completes.
        /// </summary>
        public FavoriteManager favoriteManager;
        public LogManager logManager;
        public IPersistenceManager persistenceManager;

        /// <summary>
        /// The hearing system whose left and right instruments currently have OnHiPropertyChanged
        /// attached; it is replaced on each CurrentHearingSystemChanged.
        /// </summary>
        private IHearingSystem hearingSystem;
        protected IHearingModel hearingModel;
        private readonly IFavoriteExecuter _favoriteExecuter;
        protected readonly ICrossPlatformPermissions _crossPlatformPermissions;
        private ITracker _tracker;

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<AbstractLocationManager>();
        
        public AbstractLocationManager(IFavoriteExecuter favoriteExecuter, ICrossPlatformPermissions crossPlatformPermissions, ITracker tracker)
        {
            _favoriteExecuter = favoriteExecuter ?? throw new ArgumentNullException(nameof(favoriteExecuter));
            _crossPlatformPermissions = crossPlatformPermissions ?? throw new ArgumentNullException(nameof(crossPlatformPermissions));

            // From here on, every connectivity change triggers a position lookup in
            // Connectivity_ConnectivityChanged.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            // GetLogManager blocks until the async singleton lookup finishes, because a
            // constructor cannot await.
            logManager = GetLogManager();
            persistenceManager = Mvx.GetSingleton<IPersistenceManager>();
            hearingModel = Mvx.GetSingleton<IHearingModel>();
            hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;
            // Hooks the instruments of the system that is current at construction; later switches
            // go through OnCurrentHearingSystemChanged, which detaches the old one first.
            AttachToHearingSystem(hearingModel.CurrentHearingSystem);

            RegionWasEnteredDuringMixInSession = false;
            RegionEvaluatedWhileIBackground = false;

            _tracker = tracker;
        }

        /// <summary>
        /// Only Entered transitions are handled. The region id is mapped to a favorite, and that
        /// favorite is applied at once, postponed, or offered to the user, depending on mix-in
        /// state, the auto-update setting and whether the app is in background.
        /// </summary>
        public void GeoRegionStateChanged(GeofenceResult e)
        {
            logger.Trace("GeoRegionStateChanged  : {0} -> {1}, {2}  ", e.Transition, e.Latitude, e.Longitude);
            if (e.Transition == GeofenceTransition.Entered)
            {
                // While either side is mixing in, the entry is only remembered.
                // OnHiPropertyChanged replays it once every instrument reports Off, which clears
                // the flag again.
                if (hearingModel.CurrentHearingSystem.HILeft.MixInState != HIMixInState.Off || hearingModel.CurrentHearingSystem.HIRight.MixInState != HIMixInState.Off)
                {
                    RegionWasEnteredDuringMixInSession = true;
                    return;
                }

                RegionWasEnteredDuringMixInSession = false;
                favoriteManager = Mvx.GetSingleton<FavoriteManager>();

                // Favorites are matched to the region by exact equality of latitude and longitude,
                // so a favorite whose stored coordinates differ from its region's at all is not
                // found and nothing happens.
                if (Fence.Regions.ContainsKey(e.RegionId))
                {
                    GeofenceCircularRegion actualRegion = Fence.Regions[e.RegionId];
                    Favorite actualFavorite = favoriteManager.Favorites.FirstOrDefault(fav => fav.Latitude == actualRegion.Latitude && fav.Longitude == actualRegion.Longitude);
                    // A favorite that is already selected is not applied again.
                    if (actualFavorite != null && !actualFavorite.IsSelected)
                    {
                        // A missing setting (null) counts as permission, the same as true; only an
                        // explicit false leads to a notification or a dialog.
                        bool? autoUpdateFavAllow = persistenceManager.GetFavoritesAutoUpdate(hearingModel.DemoMode);

                        //if favorites AutoUpdate is false, interact with user
                        if (!autoUpdateFavAllow.HasValue || autoUpdateFavAllow.Value)
                        {
                            if (AppIsInBackground())
                            {
                                logger.Trace("GeoRegionStateChanged - App in BackGround, start Discovery to set favorite {0}", actualFavorite.FriendlyName);
                                //resume Discovery, will apply favorite eventually after Discovery is finished; otherwise apply directly


                                IConnectionManager connMgr = Mvx.GetSingleton<IConnectionManager>();

                                IConnectionManagerConfiguration _connectionConfiguration = Mvx.GetSingleton<IConnectionManagerConfiguration>();

                                // When the connection is dropped in background, the instruments
                                // cannot take the program now. The flag marks the entry and
                                // discovery is resumed, and the State branch of
                                // OnHiPropertyChanged applies the favorite once an instrument is
                                // connected.
                                if (_connectionConfiguration.DisconnectWhenGoingToBackground)
                                {
                                    RegionEvaluatedWhileIBackground = true;
                                    connMgr.ResumeDiscovery();
                                }
                                else
                                {
                                    // The program is selected and tracked before the favorite is
                                    // sent to the instruments; the foreground path below uses the
                                    // same order.
                                    FavoriteRegionEnteredChangeProgram(actualFavorite);
                                    _favoriteExecuter.ApplyFavorite(actualFavorite);
                                }
                            }
                            else
                            {
                                FavoriteRegionEnteredChangeProgram(actualFavorite);
                                _favoriteExecuter.ApplyFavorite(actualFavorite);
                            }
                        }
                        else
                        {
                            //if app is in background, show notification instead of screen
                            if (AppIsInBackground())
                            {
                                // The base PostNotification is empty, so without an override a
                                // background entry with auto-update off has no visible effect.
                                PostNotification(actualFavorite);
                            }
                            else
                            {
                                SetupDialog(actualFavorite);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Wraps the given instrument in event args and raises LastKnownLocationChanged; no
        /// location is read here.
        /// </summary>
        public void ChangeLastKnown(IHearingInstrument hi)
        {
            LastKnownLocationChangedEventArgs args = new LastKnownLocationChangedEventArgs();
            args.HI = hi;
            //Fire event
            LastKnownLocationChanged.Raise(this, args);
        }
        //used to alert the consumer
        public event EventHandler<LastKnownLocationChangedEventArgs> LastKnownLocationChanged;


        public abstract void SetupDialog(Favorite favorite);
        /// <summary>
        /// Default does nothing; platforms override it to tell the user about a region entry while
        /// in background.
        /// </summary>
        public virtual void PostNotification(Favorite favorite)
        {
        }

        public abstract float GetDistanceBetween(Position locationA, Position locationB);

        /// <summary>
        /// Picks the last program definition whose Favorite is the same object as the argument
        /// (reference equality, not equal values). It then tracks the change with source "GPS" and
        /// asks the program manager to select that program.
        /// </summary>
        public void FavoriteRegionEnteredChangeProgram(Favorite favorite)
        {
            var _progManager = Mvx.GetSingleton<ProgramManager>();
            var selectedProgram = _progManager.AvailableProgramDefinitions.LastOrDefault(prog => ReferenceEquals(prog.Favorite, favorite));
            logger.Trace("FavoriteRegionEnteredChangeProgram - Index : {0} , ProgramIndex : {1} ", selectedProgram.Index, favorite.ProgramIndex);

            _tracker.ProgramEvent().ChangedProgram(selectedProgram.Index, selectedProgram.EnvironmentId, "GPS", _progManager.IsInFavorite, "SmartPhone");

            _progManager.SelectFavoriteOnRegionChange(selectedProgram);
        }
        public void FavoriteRegionEnteredChangeProgramCancel()
        {

        }
        
        private static LogManager GetLogManager()
        {
            // Wait blocks the calling thread until the singleton task completes; Result then
            // returns the manager.
            var task = Singleton.Get<LogManager>();
            task.Wait();
            return task.Result;
        }
        
        /// <summary>
        /// Wraps the geofence location in LocationChangedEventArgs and raises LocationChanged; a
        /// null location is logged as a warning and still forwarded.
        /// </summary>
        public void GeoLocationChanged(GeofenceLocation location)
        {
            if (location == null)
            {
                logger.Warn("GeoLocationChanged - location is NULL");
            }


            LocationChangedEventArgs args = new LocationChangedEventArgs();
            args.Location = location;
            OnLocationChanged(args);
        }
        public void OnLocationChanged(LocationChangedEventArgs args)
        {
            LocationChanged.Raise(this, args);
        }
        /// <summary>
        /// Logs the error text and forwards it as the Status of ErrorChangedEventArgs through
        /// ErrorChanged.
        /// </summary>
        public void GeoErrorChanged(string error)
        {
            ErrorChangedEventArgs args = new ErrorChangedEventArgs();
            logger.Warn("GeoErrorChanged: {0}", error);
            args.Status = error;
            OnErrorChanged(args);
        }

        public void OnErrorChanged(ErrorChangedEventArgs args)
        {
            ErrorChanged.Raise(this, args);
        }
        /// <summary>
        /// Declared async void because it is an event handler. When permission is missing or the
        /// one-second lookup fails, the args carry no Location but still report IsConnected.
        /// </summary>
        public async void Connectivity_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            ConnectivityChangedEventArgs con = new ConnectivityChangedEventArgs();
            Position position = await GetPosAsync();
            if (position != null)
            {
                con.Location = new GeofenceLocation() { Latitude = position.Latitude, Longitude = position.Longitude };
            }
            con.IsConnected = e.IsConnected;
            OnConnectionChanged(con);
        }

        public void OnConnectionChanged(ConnectivityChangedEventArgs args)
        {
            ConnectionChangedChanged.Raise(this, args);
        }
        public event EventHandler<ErrorChangedEventArgs> ErrorChanged;
        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler<LocationChangedEventArgs> LocationChanged;
        public event EventHandler<ConnectivityChangedEventArgs> ConnectionChangedChanged;

        /// <summary>
        /// Fence and Connectivity below read the plugin's current static instance on every access
        /// in the same way, rather than keeping their own copy.
        /// </summary>
        public IGeolocator Locator { get { return Plugin.Geolocator.CrossGeolocator.Current; } }

        public IGeofence Fence { get { return CrossGeofence.Current; } }

        public IConnectivity Connectivity { get { return CrossConnectivity.Current; } }


        /// <summary>
        /// The IsListening guard keeps repeated calls from attaching Locator_PositionChanged twice.
        /// The start task is not awaited, so the handler is attached while the listener may still
        /// be starting.
        /// </summary>
        public void StartListening()
        {
            if (Locator.IsListening)
                return;

            Locator.DesiredAccuracy = 15;
            var settings = new ListenerSettings
            {
                AllowBackgroundUpdates = true
            };

            // Updates at most every 2 seconds or 15 metres, without heading, and background
            // updates are allowed through the settings.
            Locator.StartListeningAsync(TimeSpan.FromSeconds(2), 15, false, settings);
            Locator.PositionChanged += Locator_PositionChanged;
        }

        public void StopListening()
        {
            // Mirrors the guard in StartListening, so the handler is removed only while listening.
            if (!Locator.IsListening)
                return;

            Locator.StopListeningAsync();
            Locator.PositionChanged -= Locator_PositionChanged;

        }

        public void Locator_PositionChanged(object sender, PositionEventArgs e)
        {
            PositionChangedEventArgs args = new PositionChangedEventArgs
            {
                Position = e.Position
            };

            OnPositionChanged(args);
        }

        public void OnPositionChanged(PositionChangedEventArgs args)
        {
            PositionChanged.Raise(this, args);
        }

        public async Task<Position> GetPosAsync()
        {
            // Only the "always" location permission counts; "when in use" alone makes this return
            // null.
            if (await _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.LocationAlways) != Xamarin.Essentials.PermissionStatus.Granted)
                return null;

            try
            {
                // Asks Xamarin.Essentials for a high-accuracy fix with a one-second timeout; any
                // exception, including a timeout, is logged and turned into null below.
                return (await Xamarin.Essentials.Geolocation.GetLocationAsync(new Xamarin.Essentials.GeolocationRequest(Xamarin.Essentials.GeolocationAccuracy.High, TimeSpan.FromSeconds(1)))).ToPosition();
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Unable to get location, may need to increase timeout");
                return null;
            }
        }

        /// <summary>
        /// True only when there is network connectivity and geolocation is enabled as well.
        /// </summary>
        public bool IsConnected => Connectivity.IsConnected && Locator.IsGeolocationEnabled;


        public bool IsGeolocationAvailable => Locator.IsGeolocationAvailable;

        public bool IsGeolocationEnabled => Locator.IsGeolocationEnabled;

        /// <summary>
        /// Set when a region entry in background resumed discovery instead of applying a favorite;
        /// cleared by the State branch of OnHiPropertyChanged.
        /// </summary>
        private bool RegionEvaluatedWhileIBackground { set; get; }
        /// <summary>
        /// Set when a region entry arrived during a mix-in session; checked by the MixInState
        /// branch of OnHiPropertyChanged.
        /// </summary>
        private bool RegionWasEnteredDuringMixInSession { set; get; }
        public IReadOnlyDictionary<string, GeofenceCircularRegion> GetRegions()
        {
            return Fence.Regions;
        }

        /// <summary>
        /// With no regions, monitoring is left untouched. Otherwise the regions are copied into a
        /// new dictionary before all monitoring stops, so the same region objects can be registered
        /// again with ShowNotification set to status.
        /// </summary>
        public void BroadcastLocalNotifications(bool status)
        {
            if (!Fence.Regions.Any())
                return;

            var _fencesTempList = Fence.Regions.ToDictionary(i => i.Key, i => i.Value);

            StopMonitoringAllRegions();
            var _fencesTemp = _fencesTempList.Values.ToArray();

            foreach (GeofenceCircularRegion fence in _fencesTemp)
            {
                fence.ShowNotification = status;
            }

            StartMonitoringAllRegions(_fencesTemp);
        }


        /// <summary>
        /// Plugin exceptions are caught and dropped here, and likewise in StartMonitoringAllRegions
        /// and StopMonitoringAllRegions. StartMonitoringRegion is the only monitoring call that
        /// lets them reach the caller.
        /// </summary>
        public void StopMonitoring(string id)
        {
            try
            {
                Fence.StopMonitoring(id);
            }
            catch (Exception)
            {
            }
        }

        public void StartMonitoringAllRegions(GeofenceCircularRegion[] regions)
        {
            try
            {
                Fence.StartMonitoring(regions);
            }
            catch (Exception)
            {
            }
        }

        public void StartMonitoringRegion(GeofenceCircularRegion region)
        {
            logger.Trace("StartMonitoringRegion : {0}", region);
            Fence.StartMonitoring(region);
        }

        public void StopMonitoringAllRegions()
        {
            try
            {
                Fence.StopMonitoringAllRegions();
            }
            catch (Exception)
            {
            }
        }

        public GeofenceLocation GetLastKnownLocation()
        {
            return Fence.LastKnownLocation;
        }

        /// <summary>
        /// Reads CrossGeofence.Current directly, the same instance that Fence returns.
        /// </summary>
        public bool IsMonitoring()
        {
            return CrossGeofence.Current.IsMonitoring;
        }

        public abstract bool AppIsInBackground();

        public abstract GeofenceCircularRegion CreateGeoFenceregion(int Id, double latitude, double longitude);

        /// <summary>
        /// Detaching before attaching ensures that only the new system's instruments drive
        /// OnHiPropertyChanged.
        /// </summary>
        private void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
        }

        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            hearingSystem = newHearingSystem;
            hearingSystem.HILeft.PropertyChanged += OnHiPropertyChanged;
            hearingSystem.HIRight.PropertyChanged += OnHiPropertyChanged;
        }

        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= OnHiPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= OnHiPropertyChanged;
        }

        /// <summary>
        /// Declared async void as an event handler, with two independent branches. The early return
        /// in the mix-in loop cannot skip the State branch, because that branch only matches a
        /// different property name.
        /// </summary>
        private async void OnHiPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MixInState")
            {
                // One instrument still mixing in ends the check; the position is looked up only
                // when all are Off.
                foreach (var hi in hearingSystem.HearingInstruments)
                {
                    if (hi.MixInState != HIMixInState.Off)
                    {
                        return;
                    }
                }

                var geofence = await PresentInKnownGeoRegion();
                // Replaying GeoRegionStateChanged re-runs the full entry logic, which resets
                // RegionWasEnteredDuringMixInSession to false.
                if (geofence != null && RegionWasEnteredDuringMixInSession)
                {
                    GeoRegionStateChanged(geofence);
                }
            }

            // The flag is cleared before the first await, so further State changes arriving during
            // the position lookup do not repeat the work.
            if (e.PropertyName == "State" && hearingSystem.AnyConnectedHearingInstruments() && RegionEvaluatedWhileIBackground)
            {
                RegionEvaluatedWhileIBackground = false;
                var geofence = await PresentInKnownGeoRegion();
                if (geofence != null)
                {
                    // The region id comes from PresentInKnownGeoRegion, which took it from the
                    // values of this same dictionary.
                    GeofenceCircularRegion actualRegion = Fence.Regions[geofence.RegionId];
                    Favorite actualFavorite = favoriteManager.Favorites.FirstOrDefault(fav => fav.Latitude == actualRegion.Latitude && fav.Longitude == actualRegion.Longitude);
                    if (actualFavorite != null && !actualFavorite.IsSelected)
                    {
                        FavoriteRegionEnteredChangeProgram(actualFavorite);

                        //apply the program to the HI's
                        _favoriteExecuter.ApplyFavorite(actualFavorite);
                    }
                    //finally, suspend Discovery
                    if (AppIsInBackground())
                    {
                        Mvx.GetSingleton<IConnectionManager>().SuspendDiscovery();
                    }
                }
            }
        }

        /// <summary>
        /// Returns an Entered result for the first monitored region whose centre lies closer than
        /// Distance.RegionRadius to the current position, using that shared radius rather than each
        /// region's own. Returns null when there is no position or no region is close enough. If
        /// two regions qualify, the first one enumerated wins.
        /// </summary>
        async Task<GeofenceResult> PresentInKnownGeoRegion()
        {
            GeofenceResult returnResult = null;
            Position position = await GetPosAsync();
            if (position != null)
            {
                LocationCoordinate location = new LocationCoordinate() { Longitude = position.Longitude, Latitude = position.Latitude };

                foreach (var item in Fence.Regions)
                {
                    //find distance
                    LocationCoordinate wlocation = new LocationCoordinate() { Longitude = item.Value.Longitude, Latitude = item.Value.Latitude };
                    double distance = Distance.BetweenTwoLocationsInMeters(wlocation, location);
                    //map according to distance
                    if (distance < Distance.RegionRadius)
                    {
                        returnResult = new GeofenceResult() { RegionId = item.Value.Id, Latitude = item.Value.Latitude, Longitude = item.Value.Longitude, Transition = GeofenceTransition.Entered };
                        break;
                    }
                }
            }

            return returnResult;
        }
    }
}
