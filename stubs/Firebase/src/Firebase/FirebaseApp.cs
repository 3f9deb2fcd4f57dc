// Stand-in for Xamarin.Firebase.Common (not served): FirebaseApp, the app's connection to Firebase.
using Android.Content;

namespace Firebase
{
    /// <summary>
    /// No Firebase project stands behind the host: the default app only marks that it was set up.
    /// </summary>
    public sealed class FirebaseApp : Java.Lang.Object
    {
        private static readonly object Sync = new object();
        private static FirebaseApp _default;

        private FirebaseApp()
        {
        }

        public static FirebaseApp InitializeApp(Context context)
        {
            lock (Sync)
            {
                return _default ??= new FirebaseApp();
            }
        }
    }
}
