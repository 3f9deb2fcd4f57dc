// Stand-in for Mono.Android (not served): Android.Media.AudioManager, the phone's sound routing.
namespace Android.Media
{
    /// <summary>
    /// Keeps the mode and the microphone mute that are set.
    /// </summary>
    public class AudioManager : Java.Lang.Object
    {
        internal AudioManager()
        {
        }

        public Mode Mode { get; set; }

        public bool MicrophoneMute { get; set; }
    }
}
