/*
 * Reads the LocationAlways status, and throws KeyNotFoundException when the args hold no such
 * entry.
 */
using Xamarin.Essentials;

namespace Gandalf.Classes
{
    public static class PermissionsChangedEventExtensions
    {
        public static PermissionStatus LocationAlways(this PermissionsChangedEventArgs args)
        {
            return args.Permissions[GandalfPermissionEnums.LocationAlways];
        }
    }
}
