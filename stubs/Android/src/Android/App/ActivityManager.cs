// Stand-in for Mono.Android (not served): Android.App.ActivityManager, the processes of the phone.
namespace Android.App
{
    public class ActivityManager : Java.Lang.Object
    {
        internal ActivityManager()
        {
        }
    }
}
