// Stand-in for Plugin.Permissions v3 (not served): opening the app's settings page.
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public interface IPermissions
    {
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    /// <summary>
    /// A plain phone has no settings app to open, so it answers false.
    /// </summary>
    public class PermissionsImplementation : IPermissions
    {
        public static PermissionsImplementation Current => (PermissionsImplementation)CrossPermissions.Current;

        public bool OpenAppSettings() => false;
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();
    }
}
