// Stand-in for Mono.Android (not served): Android.Content.ActivityNotFoundException, no activity takes the intent.
namespace Android.Content
{
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}
