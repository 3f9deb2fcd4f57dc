/*
 * Tracks the status of the location and background-location permissions and reports changes to the
 * shared CrossPlatformPermissions base. The constructor seeds both entries as Unknown, subscribes
 * to app state changes and starts a first check, so any real status counts as a change. When the
 * app becomes active and focused, for example on return from the settings screen, both statuses
 * are checked again. Each changed entry raises RaisePermissionChanged. If at least one changed,
 * LocationPermissionsChanged receives a dictionary holding both. Dispose removes the app state
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.CommonPermissions;
using Model.Managers;
using Xamarin.Essentials;

namespace Gandalf.Droid.Platform.Permissions
{
    public class CrossPlatformDroidPermissions : CrossPlatformPermissions, IDisposable
    {
        private readonly IAppStateManager _appStateManager;
        /// <summary>
        /// Last status seen for each permission. UpdateCurrentLocationPermissions compares new
        /// results against these entries and overwrites them, so they are the baseline for
        /// detecting changes.
        /// </summary>
        private readonly List<IPlatformPermission> _locationPermissions;
        private bool _disposedValue;

        public CrossPlatformDroidPermissions(IAppStateManager appStateManager)
        {
            _appStateManager = appStateManager ?? throw new ArgumentNullException(nameof(appStateManager));
            _locationPermissions = new List<IPlatformPermission>
            {
                new PlatformPermission { Permission = GandalfPermissionEnums.Location, Status = PermissionStatus.Unknown },
                new PlatformPermission { Permission = GandalfPermissionEnums.BackgroundLocation, Status = PermissionStatus.Unknown }
            };
            _appStateManager.AppStateChanged += AppStateChanged;
            UpdateCurrentLocationPermissions();
        }

        ~CrossPlatformDroidPermissions()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes the unsubscribe run once, whether it is reached through Dispose or
            // through the finalizer.
            if (!_disposedValue)
            {
                _appStateManager.AppStateChanged -= AppStateChanged;
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private void AppStateChanged(object sender, AppStateChangedEventArgs e)
        {
            if (e.New.IsAppActive && e.New.IsAppFocused)
            {
                RaiseLocationPermissionsChanged();
            }
        }

        private async Task RaiseLocationPermissionsChanged()
        {
            if (await UpdateCurrentLocationPermissions())
            {
                // Example: Location goes from Denied to Granted while BackgroundLocation stays
                // Denied. The dictionary still carries both keys, with Location as Granted and
                // BackgroundLocation as Denied.
                LocationPermissionsChanged(_locationPermissions.ToDictionary(p => p.Permission, p => p.Status));
            }
        }

        private async Task<bool> UpdateCurrentLocationPermissions()
        {
            // Becomes true if at least one status differs from the stored one. When nothing
            // changed it stays false, and no aggregate event is raised.
            bool result = false;

            foreach (var locationPermission in _locationPermissions)
            {
                var status = await this.CheckPermissionStatusAsync(locationPermission.Permission);
                if (status != locationPermission.Status)
                {
                    result = true;
                    locationPermission.Status = status;
                    RaisePermissionChanged(locationPermission.Permission, status);
                }
            }

            return result;
        }

        public override Task<PermissionStatus> CheckPermissionStatusAsync(GandalfPermissionEnums permissionType)
        {
            // Below Android Q, background location is checked as location
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.Q && permissionType == GandalfPermissionEnums.BackgroundLocation)
            {
                // Android has a separate background-location permission only from API 29. On older
                // versions foreground location covers background use, so both tracked entries end
                // up with the same status.
                permissionType = GandalfPermissionEnums.Location;
            }

            return base.CheckPermissionStatusAsync(permissionType);
        }
    }
}
