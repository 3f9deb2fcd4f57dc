// Stand-in for Mono.Android (not served): Android.Media enums: AudioUsageKind, AudioContentType, Stream, Mode, RingtoneType.
namespace Android.Media
{
    /// <summary>
    /// Only three of Android's usage kinds are defined here.
    /// </summary>
    public enum AudioUsageKind
    {
        Unknown = 0,
        Media = 1,
        NotificationRingtone = 6,
    }

    public enum AudioContentType
    {
        Unknown = 0,
        Sonification = 4,
    }

    public enum Stream
    {
        VoiceCall = 0,
        Ring = 2,
        Music = 3,
        Notification = 5,
    }

    public enum Mode
    {
        Normal = 0,
        Ringtone = 1,
        InCall = 2,
        InCommunication = 3,
    }

    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
    }
}
