/*
 * Records .NET exceptions in Crashlytics on Android by wrapping each one in a Java exception whose
 * stack trace is rebuilt from the parsed .NET frames. The reporter configures the shared Firebase
 * app through FirebaseAppConfigurator and keeps the collection flag in memory.
 */
namespace CyveZo.App.Analytics.Firebase.Droid.Crashes;

using global::Firebase.Crashlytics;
using CyveZo.App.Diagnostics.Firebase.Crashes;
using CyveZo.App.Diagnostics.Firebase.Utilities;

internal sealed class CrashlyticsException : Java.Lang.Exception
{
    private CrashlyticsException(string message, Java.Lang.StackTraceElement[] stackTrace) : base(message)
    {
        // Replaces the Java-side trace captured at construction with the parsed .NET frames, so
        // the report points at managed code.
        SetStackTrace(stackTrace);
    }

    public static CrashlyticsException Create(Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);

        // GetType() prints the full type name, giving for example
        // "System.InvalidOperationException: boom".
        var message = $"{exception.GetType()}: {exception.Message}";
        var stackTrace = StackTraceParser.Parse(exception).Select(frame =>
                new Java.Lang.StackTraceElement(frame.ClassName, frame.MethodName, frame.FileName, frame.LineNumber))
            .ToArray();

        return new CrashlyticsException(message, stackTrace);
    }
}

public class DroidFirebaseCrashReporter(Android.Content.Context appContext) : FirebaseCrashReporter
{
    private readonly Android.Content.Context _appContext = appContext;

    /// <summary>
    /// Starts as true and changes only through SetEnabledAsync; it is never read back from
    /// Crashlytics, so IsEnabledAsync returns this cached value.
    /// </summary>
    public bool IsCrashlyticsCollectionEnabled { get; private set; } = true;

    public override Task Initialize()
    {
        FirebaseAppConfigurator.Instance.ConfigureIfRequired(_appContext);
        return Task.CompletedTask;
    }

    public override Task<bool> IsEnabledAsync() => Task.FromResult(IsCrashlyticsCollectionEnabled);

    public override Task SetEnabledAsync(bool enabled)
    {
        FirebaseCrashlytics.Instance.SetCrashlyticsCollectionEnabled(enabled);
        IsCrashlyticsCollectionEnabled = enabled;
        return Task.CompletedTask;
    }

    public override void Report(Exception e)
    {
        // A null exception throws in Create instead of skipping the report.
        FirebaseCrashlytics.Instance.RecordException(CrashlyticsException.Create(e));
    }
}
