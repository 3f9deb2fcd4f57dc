/*
 * Drives a screen that shows where a user's left and right hearing instruments are on a map, with
 * a signal subview and a map subview built in the constructor. After the view is created, it
 * attaches to the hearing model's current hearing system and listens to each instrument's property
 * changes. Every "LastKnownLocation" change rebuilds HiMapAnnotationList from the instrument
 * states, their last known positions and the phone's position. When the view appears, it waits one
 * second and then runs a chain of dialogs that ends by setting a flag on the map subview. Helper
 * methods turn fixed meter spans into degree spans for a map region.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Common;
using Gandalf.Classes;
using Gandalf.Cross.ViewModel;
using Gandalf.Location;
using Gandalf.Managers.LocationPermissionsManager;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.Finder;
using Model;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Persistence;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions.Abstractions;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;
using static Resources.Strings;

namespace Gandalf.ViewModels
{
    /// <summary>
    /// Dispose must run to remove the handlers that ViewCreated and AttachToHearingSystem add,
    /// because those subscriptions keep this object referenced from the hearing model, the
    /// instruments and DemoModeHelper.
    /// </summary>
    public class FinderViewModel : MvxSubviewModel
    {
        #region Constructor 

        /// <summary>
        /// Builds the two subviews and the header, then starts an annotation pass without awaiting
        /// it. No hearing system is attached until ViewCreated, so if the position lookup finishes
        /// before then, that pass only clears HiMapAnnotationList and returns.
        /// </summary>
        public FinderViewModel(
            IHearingModel hearingModel,
            IPersistenceManager persistenceManager,
            ILocationManager locationManager,
            ICrossPlatformPermissions crossPlatformPermissions,
            ILocationPermissionsManager locationPermissionsManager,
            ITracker tracker)
        {
            _tracker = tracker;
            HearingModel = hearingModel;
            _persistenceManager = persistenceManager;
            _locationManager = locationManager;
            _locationPermissionsManager = locationPermissionsManager;
            // Both subviews get the same hearing model instance as this screen, so they see the
            // same current hearing system.
            RViewModel = new RSSIViewModel(HearingModel);

            AddSubviewModel(RViewModel);
            FinderMapModel = new FinderMapViewModel(HearingModel, _locationManager, crossPlatformPermissions);
            AddSubviewModel(FinderMapModel);

            ScreenTitle = new StringsIds("FinderHeaderTitle");
            var cancelButton = CreateCancelButton();
            // CreateCancelButton aligns the button left; the header needs it on the right, so the
            // alignment is overridden here.
            cancelButton.HorizontalAlignment = Alignment.Right;

            Header = HeaderViewModelFactory.CreateHeader(ScreenTitle, ColorStyles.Light);
            Header.ButtonList.Add(cancelButton);

            // Not awaited; the constructor returns while the position lookup is still pending.
            AnnotationForHearingInstrumentAsync();

            // Records one navigation event per construction of this view model.
            _tracker
                .NavigationEvent()
                .NavigatedTo(ViewType.Finder);
        }

        #endregion

        #region Constants

        /// <summary>
        /// Used with the span constants below to turn a map span given in meters into degrees.
        /// </summary>
        public const int NumberOfDegressInCircle = 360;

        /// <summary>
        /// East-west span in meters; LongitudeSpanAsDegrees converts it, and the result depends on
        /// latitude.
        /// </summary>
        public const double LongitudeSpanMeters = 750;

        public const double LatitudeSpanMeters = 750;

        /// <summary>
        /// Earth's equatorial circumference in meters; LatitudeCircumference scales it by the
        /// cosine of the latitude to get a smaller circle.
        /// </summary>
        public const int EarthLongitudeCircumferenceMeters = 40075160;

        /// <summary>
        /// Earth's circumference through the poles in meters, so one degree of latitude is about
        /// 40008000 / 360 ≈ 111133 m at any latitude.
        /// </summary>
        public const int EarthLatitudeCircumferenceMeters = 40008000;

        /// <summary>
        /// The left icon is also used for the combined "both" pin.
        /// </summary>
        public const string LeftHiIcon = "con_hearingaid_left_s";

        public const string RightHiIcon = "con_hearingaid_right_s";

        #endregion

        #region Private fields
        private readonly ITracker _tracker;

        private FinderMapViewModel _finderMapModel;

        /// <summary>
        /// Set by AttachToHearingSystem and cleared by DetachFromHearingSystem; annotation passes
        /// return with an empty list while it is null.
        /// </summary>
        private IHearingSystem _hearingSystem;

        private RSSIViewModel _rViewModel;

        private StringsIds _screenTitle;
        #endregion

        #region Public properties

        public RSSIViewModel RViewModel
        {
            get { return _rViewModel; }
            set { SetProperty(ref _rViewModel, value); }
        }

        public FontStyle TitleFontStyle { get; set; } = SharedThemeManager.LightTheme.FontStyles.Title;

        public FinderMapViewModel FinderMapModel
        {
            get { return _finderMapModel; }
            set
            {
                SetProperty(ref _finderMapModel, value);
            }
        }

        /// <summary>
        /// Gets or sets the header view model.
        /// </summary>
        /// <value>Is set in the constructor.</value>
        public HeaderViewModel Header { get; set; }

        /// <summary>
        /// Gets or sets the hearing model.
        /// </summary>
        public IHearingModel HearingModel { get; private set; }

        /// <summary>
        /// Copied from _hearingSystem on attach and null while no system is attached; they raise no
        /// change notification of their own, so AttachToHearingSystem refreshes all bindings after
        /// setting them.
        /// </summary>
        public IHearingInstrument HiLeft { get; set; }

        public IHearingInstrument HiRight { get; set; }

        /// <summary>
        /// Gets or sets the screen title.
        /// </summary>
        /// <value>The screen title.</value>
        public StringsIds ScreenTitle
        {
            get { return _screenTitle; }
            set { SetProperty(ref _screenTitle, value); }
        }

        /// <summary>
        /// Defaults come from the statically imported Resources.Strings members.
        /// </summary>
        public string FirstTimeAlertTitle { get; set; } = FinderInfoTitleHaveLost;

        public string FirstTimeAlertMessage { get; set; } = FinderInfoMessageHaveLost;

        public string FirstTimeAlertButtonOk { get; set; } = FinderInfoHaveLostButtonOK;

        /// <summary>
        /// Threshold for IsNearbyAnnotation, compared with whatever
        /// ILocationManager.GetDistanceBetween returns.
        /// </summary>
        public const float NearbyDistance = 2f;

        /// <summary>
        /// AnnotationForHearingInstrumentAsync uses Both when the two instruments share one pin,
        /// and Left or Right for separate pins.
        /// </summary>
        public StringsIds AnnotationTitleBoth { get; set; } = new StringsIds("FinderAnnotationLabelBoth");

        public StringsIds AnnotationTitleLeft { get; set; } = new StringsIds("FinderAnnotationLabelLeft");

        public StringsIds AnnotationTitleRight { get; set; } = new StringsIds("FinderAnnotationLabelRight");

        /// <summary>
        /// Cleared and refilled on each annotation pass; being observable, bound views see each
        /// Clear and Add as it happens.
        /// </summary>
        public ObservableCollection<HiAnnotationModel> HiMapAnnotationList { get; set; } =
            new ObservableCollection<HiAnnotationModel>();

        public bool LocationIsAccurateEnough { get; private set; }

        /// <summary>
        /// Reads through to DemoModeHelper; changes reach bindings only through
        /// DemoModeHelper_IsInDemoModeChanged, which is subscribed in ViewCreated.
        /// </summary>
        public bool IsInDemoMode
        {
            get { return DemoModeHelper.IsInDemoMode; }
        }

        /// <summary>
        /// Occurs when [the last known position was updated].
        /// </summary>
        public event EventHandler LastKnownPositionWasUpdated;


        #endregion

        #region Protected methods

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Unsubscribes from the instruments of both the attached system and the model's
                // current system. HearingModel is nulled last because the steps before it still
                // read it.
                DetachFromHearingSystem(_hearingSystem);

                HiLeft = null;
                HiRight = null;
                HearingModel.CurrentHearingSystemChanged -= CurrentHearingSystemChanged;
                DetachFromHearingSystem(HearingModel.CurrentHearingSystem);
                DemoModeHelper.IsInDemoModeChanged -= DemoModeHelper_IsInDemoModeChanged;

                _hearingSystem = null;
                HearingModel = null;
            }
        }

        /// <summary>
        /// Called when the view has been created.
        /// </summary>
        public override void ViewCreated()
        {
            base.ViewCreated();
            _locationPermissionsManager.IgnoreBadge = true;
            // Attaches before subscribing, so the first system comes from the current value and
            // later ones arrive through the handler's old/new pair.
            AttachToHearingSystem(HearingModel.CurrentHearingSystem);
            HearingModel.CurrentHearingSystemChanged += CurrentHearingSystemChanged;
            DemoModeHelper.IsInDemoModeChanged += DemoModeHelper_IsInDemoModeChanged;
            // Pushes the current demo-mode value to bindings, since changes made before the
            // subscription above were never forwarded.
            RaisePropertyChanged(nameof(IsInDemoMode));
        }

        /// <summary>
        /// The lifecycle call returns at the await; ShowDialogs runs on the continuation about 1000
        /// ms later.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();
            // Let page finish and then show the dialogs
            await Task.Delay(1000);
            ShowDialogs();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Event handler for CurrentHearingSystemChanged
        /// </summary>
        /// <param name="oldHearingSystem">The old hearing system</param>
        /// <param name="newHearingSystem">The new hearing system</param>
        private void CurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            // Detach runs first: it unsubscribes the old instruments and clears _hearingSystem.
            // Attach then sets the field and HiLeft/HiRight from the new system, so only one
            // system's instruments stay subscribed.
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
        }

        /// <summary>
        /// Gets all annotations for HearingInstrument on map.
        /// </summary>
        /// <returns>Return annotations for HearingInstrument.</returns>
        private async Task AnnotationForHearingInstrumentAsync()
        {
            // Does nothing once HearingModel is null, as after Dispose. Both branches below await
            // the phone position, clear the list, and return with it empty if no hearing system is
            // attached.
            if (HearingModel != null)
            {
                // Demo mode places pins from instrument states alone. It never checks whether the
                // two positions are close to each other.
                if (HearingModel.DemoMode)
                {
                    var userLocation = await _locationManager.GetPosAsync();
                    HiMapAnnotationList.Clear();
                    if (_hearingSystem == null)
                    {
                        return;
                    }

                    if (userLocation == null)
                    {
                        Logger.Trace("User location is nil. No annotations will be added to finder map !!!");
                        return;
                    }

                    var hiLeftPosition = GetHiLocation(HiLeft, userLocation);

                    var hiRightPosition = GetHiLocation(HiRight, userLocation);

                    // Checked after the position helpers have run; a phone position at the default
                    // coordinates leaves the list empty.
                    if (FinderMapModel.IsDefaultLocation(userLocation.Latitude, userLocation.Longitude))
                    {
                        Logger.Trace(
                            "User location latitude and longitude are 0. No annotations will be added to finder map !!!");
                        return;
                    }

                    // If both sides are connected, one pin goes at the phone position. Otherwise
                    // each side whose state ranks above NotConnected gets its own pin at its
                    // GetHiLocation result.
                    if (AreBothSidesConnected())
                    {
                        HiMapAnnotationList.Add(new HiAnnotationModel
                        {
                            Title = AnnotationTitleBoth,
                            Icon = LeftHiIcon,
                            Location = userLocation,
                            PastTime = DateTime.Now
                        });
                    }
                    else
                    {
                        // The ">" relies on the enum order of HearingInstrumentState. PastTime is
                        // now for a Connected side; otherwise it is the timestamp of the last
                        // known location read through _hearingSystem.
                        if (HiLeft.State > HearingInstrumentState.NotConnected)
                        {
                            HiMapAnnotationList.Add(new HiAnnotationModel
                            {
                                Title = AnnotationTitleLeft,
                                Icon = LeftHiIcon,
                                Location = hiLeftPosition,
                                PastTime = (HiLeft.State == HearingInstrumentState.Connected)
                                    ? DateTime.Now
                                    : _hearingSystem.HILeft.LastKnownLocation.Timestamp.DateTime
                            });
                        }

                        if (HiRight.State > HearingInstrumentState.NotConnected)
                        {
                            HiMapAnnotationList.Add(new HiAnnotationModel
                            {
                                Title = AnnotationTitleRight,
                                Icon = RightHiIcon,
                                Location = hiRightPosition,
                                PastTime = (HiRight.State == HearingInstrumentState.Connected)
                                    ? DateTime.Now
                                    : _hearingSystem.HIRight.LastKnownLocation.Timestamp.DateTime
                            });
                        }
                    }
                }
                else
                {
                    // Outside demo mode the phone position may be null; GetHiLocation then gives
                    // null for a Connected side but still gives the last known position for other
                    // states.
                    var userLocation = await _locationManager.GetPosAsync();

                    HiMapAnnotationList.Clear();
                    if (_hearingSystem == null)
                    {
                        return;
                    }

                    var hiLeftLocation = GetHiLocation(HiLeft, userLocation);
                    var hiRightLocation = GetHiLocation(HiRight, userLocation);

                    // With both positions there are one or two pins, with one position only that
                    // side's pin, and with neither the list stays empty. Example: left Connected
                    // at the phone position and right disconnected with a last known position 1
                    // unit away gives nearby but not both connected, so two pins are added with
                    // the left one shifted.
                    if (hiLeftLocation != null && hiRightLocation != null)
                    {
                        // The two sides merge into a single "both" pin at the phone position only
                        // when both are Connected and within NearbyDistance.
                        if (AreBothSidesConnected() && IsNearbyAnnotation(hiLeftLocation, hiRightLocation))
                        {
                            HiMapAnnotationList.Add(new HiAnnotationModel
                            {
                                Title = AnnotationTitleBoth,
                                Icon = LeftHiIcon,
                                Location = userLocation,
                                PastTime = DateTime.Now
                            });
                        }
                        else
                        {
                            if (IsNearbyAnnotation(hiLeftLocation, hiRightLocation))
                            {
                                // Moves the left pin by 2e-05 degrees in latitude and longitude,
                                // about 2e-05 × 111133 ≈ 2.2 m north, so the two pins are not
                                // drawn on top of each other.
                                hiLeftLocation.Latitude = hiLeftLocation.Latitude + 2e-05;
                                hiLeftLocation.Longitude = hiLeftLocation.Longitude + 2e-05;
                            }
                            // Each pin gets a new Position holding only latitude and longitude.
                            HiMapAnnotationList.Add(new HiAnnotationModel
                            {
                                Title = AnnotationTitleLeft,
                                Icon = LeftHiIcon,
                                Location =
                                new Position
                                {
                                    Latitude = hiLeftLocation.Latitude,
                                    Longitude = hiLeftLocation.Longitude
                                },
                                PastTime = (HiLeft.State == HearingInstrumentState.Connected)
                                    ? DateTime.Now
                                    : _hearingSystem.HILeft.LastKnownLocation.Timestamp.DateTime
                            });
                            HiMapAnnotationList.Add(new HiAnnotationModel
                            {
                                Title = AnnotationTitleRight,
                                Icon = RightHiIcon,
                                Location =
                                new Position
                                {
                                    Latitude = hiRightLocation.Latitude,
                                    Longitude = hiRightLocation.Longitude
                                },
                                PastTime = (HiRight.State == HearingInstrumentState.Connected)
                                    ? DateTime.Now
                                    : _hearingSystem.HIRight.LastKnownLocation.Timestamp.DateTime
                            });
                        }
                    }
                    else if (hiLeftLocation != null)
                    {
                        // Only the left side has a position, so only its pin is added; for a
                        // Connected side that position is the phone's.
                        HiMapAnnotationList.Add(new HiAnnotationModel
                        {
                            Title = AnnotationTitleLeft,
                            Icon = LeftHiIcon,
                            Location =
                            new Position
                            {
                                Latitude = hiLeftLocation.Latitude,
                                Longitude = hiLeftLocation.Longitude
                            },
                            PastTime = (HiLeft.State == HearingInstrumentState.Connected)
                                ? DateTime.Now
                                : _hearingSystem.HILeft.LastKnownLocation.Timestamp.DateTime
                        });
                    }
                    else if (hiRightLocation != null)
                    {
                        HiMapAnnotationList.Add(new HiAnnotationModel
                        {
                            Title = AnnotationTitleRight,
                            Icon = RightHiIcon,
                            Location =
                            new Position
                            {
                                Latitude = hiRightLocation.Latitude,
                                Longitude = hiRightLocation.Longitude
                            },
                            PastTime = (HiRight.State == HearingInstrumentState.Connected)
                                ? DateTime.Now
                                : _hearingSystem.HIRight.LastKnownLocation.Timestamp.DateTime
                        });
                    }
                }
            }
        }

        /// <summary>
        /// A null instrument or NotConnected gives null. Connected gives the phone position object
        /// itself, unless that is null or at the default coordinates. Any other state gives a new
        /// Position copied from the last known location. Example: a Connected side with the phone
        /// at the default coordinates gives null.
        /// </summary>
        private Position GetHiLocation(IHearingInstrument hearingInstrument, Position currentLocation)
        {
            Position hiLocation = null;

            if (hearingInstrument == null || hearingInstrument.State == HearingInstrumentState.NotConnected)
            {
                return null;
            }

            if (hearingInstrument.State == HearingInstrumentState.Connected)
            {
                if ((currentLocation != null) &&
                    (FinderMapModel.IsDefaultLocation(currentLocation.Latitude, currentLocation.Longitude) == false))
                {
                    hiLocation = currentLocation;
                }
            }
            else
            {
                // Default last-known coordinates may be overwritten with the other side's before
                // they are copied below.
                if ((FinderMapModel.IsDefaultLocation(hearingInstrument.LastKnownLocation.Latitude,
                    hearingInstrument.LastKnownLocation.Longitude)))
                {
                    AttemptLocationCorrection(hearingInstrument);
                }

                hiLocation = new Position
                {
                    Latitude = hearingInstrument.LastKnownLocation.Latitude,
                    Longitude = hearingInstrument.LastKnownLocation.Longitude
                };
            }

            if (hiLocation == null)
            {
                return null;
            }

            return hiLocation;
        }

        /// <summary>
        /// Returns false if either position is null; otherwise the pair counts as nearby up to and
        /// including a distance of 2, so 2.0 is nearby and 2.1 is not.
        /// </summary>
        public bool IsNearbyAnnotation(Position hiLeftPosition, Position hiRightPosition)
        {
            if (hiLeftPosition == null || hiRightPosition == null)
                return false;

            float distance = _locationManager.GetDistanceBetween(hiLeftPosition, hiRightPosition);

            return distance <= NearbyDistance;
        }

        /// <summary>
        /// Holds the flag that records that the first finder dialog was closed.
        /// </summary>
        private readonly IPersistenceManager _persistenceManager;

        private readonly ILocationManager _locationManager;

        private readonly ILocationPermissionsManager _locationPermissionsManager;

        public void ShowDialogs()
        {
            // On iOS with DisconnectWhenGoingToBackground on, this dialog is shown every time,
            // whatever the first-time flag says. Both buttons record a decision to the tracker;
            // the Disable button first turns the setting off.
            if (CrossDeviceInfo.Current.Platform == Platform.iOS &&
                Mvx.Resolve<IConnectionManagerConfiguration>().DisconnectWhenGoingToBackground)
            {
                var buttons = new[]
                {
                    DialogViewModelInitArguments.CreateDefaultButton(
                        new StringsIds("FinderInfoMFiOptimizedDisableButtonText"),
                        new MvxCommand(DisableOptimizeConnection), true),
                    DialogViewModelInitArguments.CreateBoldButton(new StringsIds("FinderInfoMFiOptimizedEnableButtonText"),
                         new MvxCommand(() =>
                         {
                             _tracker
                             .FinderEvent()
                             .FindMyHearingAidsDecision("KeepIt");
                         }), true)
                };
                DialogViewModel.ShowDialog(new StringsIds("FinderInfoMFiOptimizedOnTitle"),
                    new StringsIds("FinderInfoMFiOptimizedOnBody"),
                    buttons,
                    float.NaN,
                    DialogPlacement.NotSet,
                    null,
                    false,
                    (obj) => {
                        // Closing the dialog sets the first-time flag, so the short "have lost"
                        // dialog below is skipped later, and then continues the chain.
                        _persistenceManager.SetUserSetting("settings.finder.first.time.dialog.shown", true);
                        CheckLocationAndNetwork();
                    },
                    true,
                    GNOrientation.Horizontal,
                    UITestIDs.DialogBoxMFiOptimizeNotification,
                    null,
                    false
                );
                return;
            }

            // The "NA" decision is recorded whenever the optimization dialog is not shown.
            _tracker
                .FinderEvent()
                .FindMyHearingAidsDecision("NA");

            // Once the flag is set, the info dialog is skipped and the chain goes straight to the
            // location and network check.
            if (_persistenceManager.GetUserSettingAsBool("settings.finder.first.time.dialog.shown") == true)
            {
                CheckLocationAndNetwork();
                return;
            }

            // The only button has no command; the close callback below sets the flag and continues
            // the chain.
            var buttons2 = new[]
            {
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("FinderInfoHaveLostButtonOK"), null, true)
            };
            DialogViewModel.ShowDialog(new StringsIds("FinderInfoTitleHaveLost"),
                new StringsIds("FinderInfoMessageHaveLostShort"),
                buttons2,
                float.NaN,
                DialogPlacement.NotSet,
                null,
                false,
                (obj) => {
                    _persistenceManager.SetUserSetting("settings.finder.first.time.dialog.shown", true);
                    CheckLocationAndNetwork();
                },
                true,
                GNOrientation.Horizontal,
                UITestIDs.DialogBoxHiLost,
                null,
                false);
        }


        /// <summary>
        /// A missing geolocation service or network shows a dialog. The permission step runs after
        /// that dialog closes or immediately, so every path through here ends in
        /// CheckLocationPermissions.
        /// </summary>
        private void CheckLocationAndNetwork()
        {
            // The network monitor is resolved from the Mvx container on each call.
            var network = Mvx.GetSingleton<global::Common.INetworkMonitor>();

            if (!_locationManager.IsGeolocationEnabled || !network.IsNetworkAvailable)
            {
                DialogViewModel.ShowDialog(new StringsIds("FavoriteDetailsLocationNoGPS"),
                new StringsIds("EnableLocationAndNetwork"),
                float.NaN,
                DialogPlacement.NotSet,
                null,
                false,
                (obj) => {
                    CheckLocationPermissions();
                },
                true,
               null,
                GNOrientation.Horizontal,
                UITestIDs.DialogBoxCheckLocationAndNetwork,
                false);
                return;
            }
            CheckLocationPermissions();
        }

        private void CheckLocationPermissions()
        {
            // Last step of the dialog chain; this class sets the map subview's
            // CanShowLocationPermissions only here.
            FinderMapModel.CanShowLocationPermissions = true;
        }

        /// <summary>
        /// Bound to the Disable button; turns off disconnect-on-background in the shared connection
        /// configuration, then records "Disable".
        /// </summary>
        private void DisableOptimizeConnection()
        {
            Mvx.GetSingleton<IConnectionManagerConfiguration>().DisconnectWhenGoingToBackground = false;
            _tracker
                .FinderEvent()
                .FindMyHearingAidsDecision("Disable");
        }

        /// <summary>
        /// Attaches to a hearing system
        /// </summary>
        /// <param name="newHearingSystem">The hearing system to attach to</param>
        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            // Assigned before the null check, so a null system also clears the field.
            _hearingSystem = newHearingSystem;

            if (_hearingSystem == null)
            {
                HiLeft = null;
                HiRight = null;
                RaiseAllPropertiesChanged();
                return;
            }

            // Assumes both instruments are present on a non-null system.
            HiLeft = _hearingSystem.HILeft;
            HiRight = _hearingSystem.HIRight;

            // Both sides share one handler, and HiPropertyChanged does not tell which side raised
            // the change.
            HiLeft.PropertyChanged += HiPropertyChanged;
            HiRight.PropertyChanged += HiPropertyChanged;

            // Refreshes every binding on this view model, including HiLeft and HiRight.
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Detaches from a hearing system
        /// </summary>
        /// <param name="oldHearingSystem">The hearing system to detach from</param>
        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            if (oldHearingSystem == null)
            {
                return;
            }

            // Removes the handler AttachToHearingSystem added, then clears _hearingSystem even
            // when oldHearingSystem is not the attached system.
            oldHearingSystem.HILeft.PropertyChanged -= HiPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= HiPropertyChanged;
            _hearingSystem = null;
        }

        private void HiPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only LastKnownLocation changes count; other properties such as State do not rebuild
            // the pins. The event is raised first, then a rebuild starts without being awaited.
            if ((sender is IHearingInstrument) && (e.PropertyName == "LastKnownLocation"))
            {
                LastKnownPositionWasUpdated.Raise(this, EventArgs.Empty);
                AnnotationForHearingInstrumentAsync();
            }
        }

        private void DemoModeHelper_IsInDemoModeChanged(object sender, EventArgs e)
        {
            // Forwards DemoModeHelper's change so bindings re-read IsInDemoMode.
            RaisePropertyChanged(nameof(IsInDemoMode));
        }

        /// <summary>
        /// Calculates the circumference of the circle of latitude
        /// </summary>
        /// <returns>The latitudes circumference</returns>
        /// <param name="latitudeForCoordinate">Latitude for the coordinate</param>
        public double LatitudeCircumference(double latitudeForCoordinate)
        {
            // Converts degrees to radians (pi divided by 180)
            return EarthLongitudeCircumferenceMeters * Math.Cos(latitudeForCoordinate * Math.PI / 180);
        }

        /// <summary>
        /// Calculates the longitude span
        /// </summary>
        /// <returns>The span as degrees</returns>
        /// <param name="latitudeForCoordinate">Latitude for the coordinate</param>
        public double LongitudeSpanAsDegrees(double latitudeForCoordinate)
        {
            // Example: at latitude 60° the circle is 40075160 × 0.5 = 20037580 m, so 360 × 750 /
            // 20037580 ≈ 0.01348°. At the equator it is ≈ 0.00674°, and near the poles the cosine
            // tends to 0 and the span grows without bound.
            return NumberOfDegressInCircle * LongitudeSpanMeters / LatitudeCircumference(latitudeForCoordinate);
        }

        /// <summary>
        /// Calculates the latitude span
        /// </summary>
        /// <returns>The span as degrees</returns>
        public double LatitudeSpanAsDegrees()
        {
            // 360 × 750 / 40008000 ≈ 0.00675°, the same at every latitude.
            return NumberOfDegressInCircle * LatitudeSpanMeters / EarthLatitudeCircumferenceMeters;
        }

        /// <summary>
        /// Attempts to correct a hearing instrument location
        /// </summary>
        /// <param name="hi">The hearing instrument</param>
        public void AttemptLocationCorrection(IHearingInstrument hi)
        {
            // Acts only on binaural systems, read through HearingModel.CurrentHearingSystem. It
            // picks the opposite side: a right instrument is compared with HiLeft, a left one with
            // HiRight.
            if (HearingModel.CurrentHearingSystem.GetHearingSystemConfiguration() ==
                HearingSystemConfiguration.Binaural)
            {
                var otherHi = HiLeft;
                if (hi.Side == HearingInstrumentSide.Left)
                {
                    otherHi = HiRight;
                }

                // Copies the other side's coordinates into hi.LastKnownLocation in place when the
                // two timestamps differ by less than 10 s. For example, 7 s apart copies them,
                // while 12 s leaves the defaults; the timestamp itself is not changed.
                if (Math.Abs((hi.LastKnownLocation.Timestamp - otherHi.LastKnownLocation.Timestamp).TotalSeconds) < 10)
                {
                    hi.LastKnownLocation.Latitude = otherHi.LastKnownLocation.Latitude;
                    hi.LastKnownLocation.Longitude = otherHi.LastKnownLocation.Longitude;
                }
            }
        }

        /// <summary>
        /// True only when both instruments are non-null and both are exactly Connected; every other
        /// state pair gives false.
        /// </summary>
        public bool AreBothSidesConnected()
        {
            if (HiLeft == null || HiRight == null)
            {
                return false;
            }

            if (HiLeft.State == HearingInstrumentState.Connected && HiRight.State == HearingInstrumentState.Connected)
            {
                return true;
            }

            return false;
        }

        #region Events

        public ToolbarButtonViewModel CreateCancelButton()
        {
            // A click closes this view model, and the command can always execute.
            var cancelCommand = new SimplePageButtonCommand(m => { Close(this); }, m => true);

            IconViewModel cancelIcon = new IconViewModel
            {
                IconName = "icon_close_m",
                NormalColor = SharedThemeManager.LightTheme.Element
            };

            // A Cancel-type toolbar button with an icon and no label.
            var button =
                new ToolbarButtonViewModel
                {
                    ButtonType = ToolbarButtonType.Cancel,
                    Click = cancelCommand,
                    HorizontalAlignment = Alignment.Left,
                    Label = null,
                    Icon = cancelIcon,
                    IconHorizontalAlignment = Alignment.Left
                };

            return button;
        }
        #endregion
        /// <summary>
        /// One logger is shared by all instances; it writes the trace messages when an annotation
        /// pass is skipped.
        /// </summary>
        private static readonly global::Common.Logging.ILogger Logger = global::Common.Logging.LogProvider.LogManager.GetLogger<FinderViewModel>();
    }
    #endregion
}
