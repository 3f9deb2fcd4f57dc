// Stand-in for Xamarin.Firebase.Crashlytics (not served): FirebaseCrashlytics, reports crashes.
namespace Firebase.Crashlytics
{
    /// <summary>
    /// No crash service stands behind the host: recorded exceptions go nowhere.
    /// </summary>
    public sealed class FirebaseCrashlytics : Java.Lang.Object
    {
        private FirebaseCrashlytics()
        {
        }

        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        public void SetCrashlyticsCollectionEnabled(bool enabled)
        {
        }

        public void RecordException(Java.Lang.Throwable throwable)
        {
        }
    }
}
