using CyveZo.App.CrashReporter;

namespace CyveZo.App.Diagnostics.Firebase.Crashes;

/// <summary>
/// The platform-neutral Firebase crash reporter; the platform part talks to Crashlytics.
/// </summary>
public abstract class FirebaseCrashReporter : ICrashReporter
{
    public abstract Task Initialize();

    public abstract Task<bool> IsEnabledAsync();

    public abstract Task SetEnabledAsync(bool enabled);

    public abstract void Report(Exception e);
}
