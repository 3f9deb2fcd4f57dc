// Stand-in for Xamarin.Essentials (served 1.8.1 throws on this platform): runtime permissions.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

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
    /// A plain phone: no permission is granted until the host answers a request with SetStatus;
    /// a request is not shown to anyone, so it answers the status the permission has.
    /// </summary>
    public static class Permissions
    {
        private static readonly Dictionary<Type, PermissionStatus> Statuses = new Dictionary<Type, PermissionStatus>();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(StatusOf(typeof(TPermission)));
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(StatusOf(typeof(TPermission)));
        }

        /// <summary>
        /// The host's (the user's) answer for a permission.
        /// </summary>
        public static void SetStatus<TPermission>(PermissionStatus status) where TPermission : BasePermission, new()
        {
            lock (Statuses)
            {
                Statuses[typeof(TPermission)] = status;
            }
        }

        private static PermissionStatus StatusOf(Type permission)
        {
            lock (Statuses)
            {
                return Statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Denied;
            }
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
