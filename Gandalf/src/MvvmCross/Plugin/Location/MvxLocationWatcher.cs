/*
 * Enums shared by the location watcher for accuracy, tracking mode, permission state and error
 * codes.
 */
using MvvmCross;
using MvvmCross.Base;


namespace MvvmCross.Plugin.Location
{
    public enum MvxLocationAccuracy
    {
        Fine,
        Coarse
    }

    public enum MvxLocationTrackingMode
    {
        Foreground,
        Background
    }

    /// <summary>
    /// The explicit values keep Unknown at 0, so a default MvxLocationPermission reads as Unknown
    /// rather than Denied.
    /// </summary>
    public enum MvxLocationPermission
    {
        Unknown = 0,
        Denied = 1,
        Granted = 2,
    }

    public enum MvxLocationErrorCode
    {
        ServiceUnavailable,
        PermissionDenied,
        PositionUnavailable,
        Timeout,
        Network,
        Canceled,
    }
}
