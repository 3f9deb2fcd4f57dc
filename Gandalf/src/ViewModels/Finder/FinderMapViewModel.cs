/*
 * Holds the map marker the user pressed and, each time a marker is assigned, fills two display
 * strings from it using helpers of the base location view model.
 */
using Gandalf.Classes;
using Gandalf.Location;
using Model;
using Gandalf.ViewModels.Favorites;
using Plugin.Geolocator.Abstractions;

namespace Gandalf.ViewModels.Finder
{
    /// <summary>
    /// Map of where the hearing instruments were last located; the permission warning comes from
    /// the base permission handling.
    /// </summary>
    public class FinderMapViewModel : MapLocationViewModel
    {
        public FinderMapViewModel(IHearingModel hearingModel, ILocationManager locationManager, ICrossPlatformPermissions crossPlatformPermissions) : base(hearingModel, locationManager, crossPlatformPermissions)
        {}
        
        public HiAnnotationModel PressedMarkerData
        {
            get => _pressedMarkerData;
            // Both strings are recomputed on every assignment from the new marker. The value must
            // not be null, because its PastTime is read straight away. The first string comes from
            // PastTime alone, and the second from the whole marker.
            set
            {
                _pressedMarkerData = value;

                ReadableTimeString = GetHumanReadableTimeDifferenceFromNow(_pressedMarkerData.PastTime);
                ReadableNewTimeString = GetTimeString(_pressedMarkerData);
            }
        }

        public string ReadableTimeString { get; set; }
        public string ReadableNewTimeString { get; set; }

        private HiAnnotationModel _pressedMarkerData;
    }
}
