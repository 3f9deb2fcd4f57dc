// Stand-in for Mono.Android (not served): Android.App.KeyguardManager, the lock screen.
namespace Android.App
{
    public class KeyguardManager : Java.Lang.Object
    {
        internal KeyguardManager()
        {
        }
    }
}
