/*
 * Callback that receives the final PermissionStatus of a permission request.
 */
using Xamarin.Essentials;

namespace Gandalf.Classes
{
    public delegate void CrossPlatformPermissionsCallbackDelegate(PermissionStatus permissionStatus);
}
