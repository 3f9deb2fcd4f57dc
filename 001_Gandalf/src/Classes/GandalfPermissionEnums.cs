namespace Gandalf.Classes
{
    /// <summary>
    /// Platform-neutral permission kinds that are mapped to Xamarin.Essentials permissions in
    /// CrossPlatformPermissions.
    /// </summary>
    public enum GandalfPermissionEnums
    {
        LocationAlways,
        LocationWhenInUse,
        Camera,
        Microphone,
        AnswerPhoneCall
    }
}
