/*
 * Runs FirebaseApp.InitializeApp at most once per process for both the crash reporter and the
 * tracker. The flag is checked and set under the lock, so concurrent callers cannot both
 * initialize.
 */
namespace CyveZo.App.Analytics.Firebase.Droid;

using global::Firebase;

internal class FirebaseAppConfigurator
{
    private static readonly Lazy<FirebaseAppConfigurator> LazyInstance = new(() => new FirebaseAppConfigurator());

    private bool _isConfigured;

    private FirebaseAppConfigurator()
    {
    }

    public static FirebaseAppConfigurator Instance => LazyInstance.Value;

    public void ConfigureIfRequired(Android.Content.Context context)
    {
        lock (this)
        {
            if (_isConfigured)
                return;

            _isConfigured = true;
            FirebaseApp.InitializeApp(context);
        }
    }
}
