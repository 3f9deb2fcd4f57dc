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
        AnswerPhoneCall,
        // The Android views' names for these.
        Location = LocationWhenInUse,
        BackgroundLocation = LocationAlways
    }
}
