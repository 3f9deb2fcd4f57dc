// Stand-in for Mono.Android (not served): Android.Media.MediaPlayer, plays sound and video.

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
    }
}
