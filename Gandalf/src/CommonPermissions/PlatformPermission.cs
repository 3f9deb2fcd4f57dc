using Gandalf.Classes;
using Xamarin.Essentials;

namespace Gandalf.CommonPermissions
{
    /// <summary>
    /// A permission of the app with the status the platform last reported for it.
    /// </summary>
    public class PlatformPermission : IPlatformPermission
    {
        public GandalfPermissionEnums Permission { get; set; }

        public PermissionStatus Status { get; set; }
    }
}
