namespace CyveZo.App.Diagnostics.Firebase.Tracking;

using CyveZo.App.Tracking;
using Cyvezo.App.SimpleTracker;

/// <summary>
/// The platform-neutral Firebase tracker: each event goes to Firebase under its name, with its
/// data as parameters; the platform part does the sending.
/// </summary>
public abstract class FirebaseTracker : INativeTracker, ISimpleTracker
{
    public abstract void Initialize();

    public abstract Task<NativeTrackerEnabled> IsEnabledAsync();

    public abstract Task SetEnabledAsync(NativeTrackerEnabled enabled);

    public abstract void Track(string eventName);

    public abstract void Track(string eventName, string key, string value);

    public abstract void Track(string eventName, IDictionary<string, string> values);

    public void Event(IEventType eventType) => Track(eventType.Name);

    public void Event(IEventType eventType, string key, string value) => Track(eventType.Name, key, value);

    public void Event(IEventType eventType, Dictionary<string, string> eventData) => Track(eventType.Name, eventData);
}
