/*
 * Location watcher contract: Start takes options plus success and error callbacks, and Stop ends
 * watching. It exposes the current and last seen positions and whether geolocation is enabled.
 * Permission changes arrive through an event.
 */
using System;
using MvvmCross.Base;

namespace MvvmCross.Plugin.Location
{
    public interface IMvxLocationWatcher
    {
        void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error);
        void Stop();
        Boolean Started { get; }
        MvxGeoLocation CurrentLocation { get; }
        MvxGeoLocation LastSeenLocation { get; }

        Boolean IsGeolocationEnabled { get; }
        event EventHandler<MvxValueEventArgs<MvxLocationPermission>> OnPermissionChanged;
    }
}
