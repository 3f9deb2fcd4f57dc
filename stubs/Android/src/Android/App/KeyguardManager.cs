// Stand-in for Mono.Android (not served): Android.App.KeyguardManager, the lock screen.
namespace Android.App
{
    /// <summary>
    /// The host has no lock screen.
    /// </summary>
    public class KeyguardManager : Java.Lang.Object
    {
        internal KeyguardManager()
        {
        }

        public bool InKeyguardRestrictedInputMode() => false;
    }
}
