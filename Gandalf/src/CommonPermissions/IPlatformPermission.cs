namespace Gandalf.CommonPermissions
{
	using Gandalf.Classes;
	using Xamarin.Essentials;

	/// <summary>
	/// Links an app permission to its actual platform status.
	/// </summary>
	public interface IPlatformPermission
    {
        /// <summary>
        /// GandalfPermission that the object is related to
        /// </summary>
        GandalfPermissionEnums Permission { get; set; }

        /// <summary>
        ///  Real permission status of the permission
        /// </summary>
        PermissionStatus Status { get; set; }
    }
}
