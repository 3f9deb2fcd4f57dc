// Stand-in for Xamarin.Essentials (served 1.8.1 throws on this platform): runtime permissions.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

[assembly: InternalsVisibleTo("Xamarin.Essentials.Droid")]

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted,
    }

    /// <summary>
    /// A permission is what the platform's part (Platform.Init) says of it: granted when the app
    /// holds it, and a request asks the user through the platform. Without a platform each is
    /// denied.
    /// </summary>
    public static class Permissions
    {
        /// <summary>
        /// The platform's check and request of a permission, by its type.
        /// </summary>
        internal static Func<Type, PermissionStatus> Check;

        internal static Func<Type, Task<PermissionStatus>> Request;

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(Check?.Invoke(typeof(TPermission)) ?? PermissionStatus.Denied);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Request?.Invoke(typeof(TPermission)) ?? Task.FromResult(PermissionStatus.Denied);
        }

        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public class Microphone : BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class LocationAlways : BasePermission
        {
        }

        public class Phone : BasePermission
        {
        }
    }
}
