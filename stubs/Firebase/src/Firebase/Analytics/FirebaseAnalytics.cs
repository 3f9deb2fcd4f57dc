// Stand-in for Xamarin.Firebase.Analytics (not served): FirebaseAnalytics, logs app events.
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    /// <summary>
    /// No analytics service stands behind the host: logged events go nowhere.
    /// </summary>
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        private static readonly FirebaseAnalytics Instance = new FirebaseAnalytics();

        private FirebaseAnalytics()
        {
        }

        public static FirebaseAnalytics GetInstance(Context context) => Instance;

        public void SetAnalyticsCollectionEnabled(bool enabled)
        {
        }

        public void LogEvent(string name, Bundle parameters)
        {
        }
    }
}
