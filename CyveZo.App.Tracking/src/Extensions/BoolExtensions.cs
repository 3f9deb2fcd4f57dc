/*
 * Turns booleans into fixed labels for tracking data, such as true to "Ok" and false to "Fail".
 * Each nullable overload returns "N/A" for null and otherwise defers to the matching bool
 * overload; TrackStartStop has no nullable form.
 */
namespace CyveZo.App.Tracking.Extensions
{
    public static class BoolExtensions
    {
        public static string TrackOkFail(this bool status) => status ? "Ok" : "Fail";
        public static string TrackOkFail(this bool? status) => status.HasValue ? status.Value.TrackOkFail() : "N/A";
        public static string TrackOnOff(this bool status) => status ? "On" : "Off";
        public static string TrackOnOff(this bool? status) => status.HasValue ? status.Value.TrackOnOff() : "N/A";
        public static string TrackYesNo(this bool status) => status ? "Yes" : "No";
        public static string TrackYesNo(this bool? status) => status.HasValue ? status.Value.TrackYesNo() : "N/A";
        public static string TrackStartStop(this bool status) => status ? "Start" : "Stop";
    }
}
