// Stand-in for Mono.Android (not served): Android.Content.ContentProvider, a component that serves data to other apps.
namespace Android.Content
{
    public abstract class ContentProvider : Java.Lang.Object
    {
    }
}
