using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Gandalf.Classes
{
    /// <summary>
    /// Base interface for cross platform permissions.
    /// </summary>
    public interface ICrossPlatformPermissions
    {
        /// <summary>
        /// Location changes have their own event because the VoIP feature needs location and GPS as
        /// well as the mic.
        /// </summary>
        event EventHandler<PermissionsChangedEventArgs> OnLocationPermissionsChanged;
        event EventHandler<PermissionChangedEventArgs> OnPermissionChanged;

        /// <summary>
        /// Gets a value indicating whether the mic permission has been granted for the app, on this device,
        /// and a value indicating whether the location permission has been granted and the gps has been turned on for this
        /// device, which is used to enable the VOIP call feature.
        /// </summary>
        /// <param name="completionHandler">The method to call when we have determined the status of the required permissions.</param>
        /// <param name="forceAll">If set to true all permissions will be checked</param>
        void RequestPermissionsMandatoryForVoip(bool forceAll, CrossPlatformPermissionsCallbackDelegate completionHandler);

        /// <summary>
        /// Gets the voip permission status.
        /// </summary>
        /// <returns>The permission status for the VoIP feature.</returns>
        Task<PermissionStatus> VoipPermissionStatusAsync();

        /// <summary>
        /// Only checks the status and never prompts; RequestPermissionAsync is the one that asks
        /// the user.
        /// </summary>
        Task<PermissionStatus> CheckPermissionStatusAsync(GandalfPermissionEnums permissionType);

        Task<PermissionStatus> RequestPermissionAsync(GandalfPermissionEnums permissionType);

        /// <summary>
        /// Fallback for permissions the user has denied for good and can only change in the system
        /// settings.
        /// </summary>
        bool OpenAppSettings();
    }
}
