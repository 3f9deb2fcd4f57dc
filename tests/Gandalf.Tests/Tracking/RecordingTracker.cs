/*
 * Records each event name and its data in two parallel lists, so index i of Events and index i of
 * Data belong to the same event. Its Enabled field starts as Enabled; IsEnabledAsync reports it
 * and SetEnabledAsync replaces it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.App.Tracking;

namespace Gandalf.Tests.Tracking
{
    /// <summary>A native tracker that remembers what it was given.</summary>
    public class RecordingTracker : INativeTracker
    {
        public NativeTrackerEnabled Enabled = NativeTrackerEnabled.Enabled;
        public readonly List<string> Events = new List<string>();
        public readonly List<Dictionary<string, string>> Data = new List<Dictionary<string, string>>();

        /// <summary>
        /// An event without data stores null, so tests can tell it apart from an empty dictionary
        /// passed on by a caller.
        /// </summary>
        public void Event(IEventType eventType) => Event(eventType, null);
        /// <summary>
        /// A single pair becomes a one-entry dictionary, and a null value stays null.
        /// </summary>
        public void Event(IEventType eventType, string key, string value) => Event(eventType, new Dictionary<string, string> { { key, value } });
        public void Event(IEventType eventType, Dictionary<string, string> eventData)
        {
            Events.Add(eventType.Name);
            Data.Add(eventData);
        }
        public void Initialize() { }
        public Task<NativeTrackerEnabled> IsEnabledAsync() => Task.FromResult(Enabled);
        public Task SetEnabledAsync(NativeTrackerEnabled enabled) { Enabled = enabled; return Task.CompletedTask; }
    }
}
