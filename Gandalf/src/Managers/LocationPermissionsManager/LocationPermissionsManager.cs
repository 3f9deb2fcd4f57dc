/*
 * Tracks whether the "location always" permission is granted and turns that into a badge count of
 * 0 or 1. The granted and ignore-badge flags are loaded from persisted user settings in the
 * constructor. They are then kept current by platform permission-change events and an initial
 * asynchronous status check. Each flag change is written back to persistence and recomputes the
 * badge, and Dispose detaches the permission-change handler.
 */
using System;
using System.ComponentModel;
using Gandalf.Classes;

using CyveZo.XPlatform.Helpers;
using Xamarin.Essentials;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

namespace Gandalf.Managers.LocationPermissionsManager
{
    public class LocationPermissionsManager : ILocationPermissionsManager, INotifyPropertyChanged, IDisposable
    {
        public LocationPermissionsManager(ICrossPlatformPermissions crossPlatformPermissions, IBadgeManager badgeManager, Persistence.IPersistenceManager persistenceManager)
        {
            _crossPlatformPermissions = crossPlatformPermissions ?? throw new ArgumentNullException(nameof(crossPlatformPermissions));
            _badgeManager = badgeManager ?? throw new ArgumentNullException(nameof(badgeManager));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));

            _isGranted = _persistenceManager.GetUserSettingAsBoolNullable(LocationPermissionsManagerIsGrantedKey);
            _ignoreBadge = _persistenceManager.GetUserSettingAsBoolNullable(LocationPermissionsManagerIgnoreBadgeKey);

            _crossPlatformPermissions.OnLocationPermissionsChanged += OnLocationPermissionsChanged;
                
            // The check is started without awaiting, so the constructor returns before the status
            // is known; the badge is refreshed when it completes, either directly or through the
            // IsGranted setter.
            CheckPermissionStatusAsync();
        }

        ~LocationPermissionsManager()
        {
            Dispose(false);
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _crossPlatformPermissions.OnLocationPermissionsChanged -= OnLocationPermissionsChanged;
            }
        }

        #region Properties

        public bool IsGranted
        {
            // A value that was never stored reads as not granted.
            get => _isGranted ?? false;

            private set
            {
                if (this.SetProperty(ref _isGranted, value))
                {
                    // A revoked permission resets IgnoreBadge to false, so the badge shows again
                    // even if the user had dismissed it before.
                    if (!_isGranted.Value)
                    {
                        IgnoreBadge = false;
                    }

                    // Persisting and recomputing happen only when SetProperty reports a change, so
                    // assigning the same value writes nothing.
                    _persistenceManager.SetUserSetting(LocationPermissionsManagerIsGrantedKey, _isGranted.Value);
                    UpdateLocationPermissions();
                }
            }
        }

        public bool IgnoreBadge
        {
            // With no stored choice the badge is suppressed; e.g. IsGranted false and no stored
            // IgnoreBadge gives a count of 0.
            get => _ignoreBadge ?? true;

            set
            {
                if (this.SetProperty(ref _ignoreBadge, value))
                {
                    _persistenceManager.SetUserSetting(LocationPermissionsManagerIgnoreBadgeKey, _ignoreBadge.Value);
                    UpdateLocationPermissions();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region Eventhandling

        private void OnLocationPermissionsChanged(object sender, PermissionsChangedEventArgs e)
        {
            // An Unknown status only sets IgnoreBadge, and only if a value was already stored;
            // with nothing stored the event is ignored and the default of true stays in effect.
            if(e.LocationAlways() == PermissionStatus.Unknown)
            {
                if (_ignoreBadge == null)
                {
                    return;
                }

                IgnoreBadge = true;
            }
            else
            {
                IsGranted = e.LocationAlways() == PermissionStatus.Granted;
            }
        }

        private async System.Threading.Tasks.Task CheckPermissionStatusAsync()
        {
            var permissionStatus = await _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.LocationAlways);
            // If the live status already matches the flag, the setter would see no change and skip
            // its refresh, so the badge is recomputed directly here; otherwise setting IsGranted
            // persists the flag and refreshes the badge.
            if(IsGranted == (permissionStatus == PermissionStatus.Granted))
            {
                UpdateLocationPermissions();
            }
            else
            {
                IsGranted = permissionStatus == PermissionStatus.Granted;
            }
        }

        #endregion
        #region Private

        private void UpdateLocationPermissions()
        {
            // The count is 1 only when permission is missing and the badge is not ignored; e.g.
            // granted false and ignore false gives 1, and either being true gives 0.
            var newValue = IsGranted || IgnoreBadge ? 0 : 1;
            _badgeManager.SetCount(newValue, "LocationPermissionsCountKey");
        }

        #endregion
        #region Members

        private const string LocationPermissionsManagerIsGrantedKey = "LocationPermissionsManagerIsGrantedKey";
        private const string LocationPermissionsManagerIgnoreBadgeKey = "LocationPermissionsManagerIgnoreBadgeKey";

        private readonly ICrossPlatformPermissions _crossPlatformPermissions;
        private readonly IBadgeManager _badgeManager;
        private readonly Persistence.IPersistenceManager _persistenceManager;

        private bool? _isGranted;
        private bool? _ignoreBadge;
        #endregion
    }
}
