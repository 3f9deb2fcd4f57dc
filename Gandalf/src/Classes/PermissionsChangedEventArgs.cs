/*
 * Carries one or more permission statuses as a read-only view. The single-permission constructor
 * wraps its pair in a new dictionary.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace Gandalf.Classes
{
    public class PermissionsChangedEventArgs : EventArgs
    {
        public PermissionsChangedEventArgs(GandalfPermissionEnums type, PermissionStatus status) : this(new Dictionary<GandalfPermissionEnums, PermissionStatus>
        {
            {type, status}
        })
        { }
        /// <summary>
        /// Stores the caller's dictionary as given, so later changes to it show through
        /// Permissions.
        /// </summary>
        public PermissionsChangedEventArgs(Dictionary<GandalfPermissionEnums, PermissionStatus> permissions)
        {
            Permissions = permissions;
        }

        public IReadOnlyDictionary<GandalfPermissionEnums, PermissionStatus> Permissions { get; }
    }
}
