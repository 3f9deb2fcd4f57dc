/*
 * Logs named events to Firebase Analytics on Android, turning optional string key/value pairs into
 * a Bundle of string parameters. Every call looks up the FirebaseAnalytics instance from the
 * stored context, and Initialize configures the shared Firebase app.
 */
namespace CyveZo.App.Analytics.Firebase.Droid.Tracking;

using global::Firebase;
using global::Firebase.Analytics;
using CyveZo.App.Diagnostics.Firebase.Tracking;
using CyveZo.App.Tracking;

public class DroidFirebaseTracker(Android.Content.Context appContext) : FirebaseTracker
{
    private readonly Android.Content.Context _appContext = appContext;

    /// <summary>
    /// Returned by IsEnabledAsync. It starts at Default and is only updated locally, never read
    /// back from Firebase.
    /// </summary>
    public NativeTrackerEnabled NativeTrackerEnabledState { get; private set; } = NativeTrackerEnabled.Default;

    public override void Initialize() => FirebaseAppConfigurator.Instance.ConfigureIfRequired(_appContext);

    public override Task<NativeTrackerEnabled> IsEnabledAsync() => Task.FromResult(NativeTrackerEnabledState);

    public override Task SetEnabledAsync(NativeTrackerEnabled enabled)
    {
        // Collection is enabled only for NativeTrackerEnabled.Default; any other value turns it
        // off.
        FirebaseAnalytics.GetInstance(_appContext).SetAnalyticsCollectionEnabled(enabled == NativeTrackerEnabled.Default);
        NativeTrackerEnabledState = enabled;
        return Task.CompletedTask;
    }

    public override void Track(string eventName) =>
        FirebaseAnalytics.GetInstance(_appContext).LogEvent(eventName, new Android.OS.Bundle());

    public override void Track(string eventName, string key, string value)
    {
        var bundle = new Android.OS.Bundle();
        bundle.PutString(key, value);
        FirebaseAnalytics.GetInstance(_appContext).LogEvent(eventName, bundle);
    }

    public override void Track(
        string eventName,
        IDictionary<string, string> values
    )
    {
        var bundle = new Android.OS.Bundle();
        foreach (var (key, value) in values)
            bundle.PutString(key, value);
        FirebaseAnalytics.GetInstance(_appContext).LogEvent(eventName, bundle);
    }
}
