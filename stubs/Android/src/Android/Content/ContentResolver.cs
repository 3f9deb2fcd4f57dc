// Stand-in for Mono.Android (not served): Android.Content.ContentResolver, the app's way into content providers and settings.
namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver()
        {
        }
    }
}
