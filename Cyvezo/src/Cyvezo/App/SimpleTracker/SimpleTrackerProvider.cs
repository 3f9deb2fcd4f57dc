/*
 * Keeps one process-wide list of trackers and forwards each Track call to every registered
 * tracker, in registration order. Registering the same tracker twice makes it receive each event
 * twice, and RemoveTracker drops only one copy.
 */
using System.Collections.Generic;

namespace Cyvezo.App.SimpleTracker
{
    public static class SimpleTrackerProvider
    {
        private static readonly List<ISimpleTracker> Trackers = new List<ISimpleTracker>();

        public static void AddTracker(ISimpleTracker simpleTracker)
        {
            Trackers.Add(simpleTracker);
        }

        public static void RemoveTracker(ISimpleTracker simpleTracker)
        {
            Trackers.Remove(simpleTracker);
        }

        public static void Track(string eventName)
        {
            // Changing the list from inside a tracker's Track, for example a tracker removing
            // itself, makes this foreach throw InvalidOperationException.
            foreach (var tracker in Trackers)
            {
                tracker.Track(eventName);
            }
        }

        public static void Track(string eventName, string key, string value)
        {
            foreach (var tracker in Trackers)
            {
                tracker.Track(eventName, key, value);
            }
        }

        public static void Track(string eventName, IDictionary<string, string> properties)
        {
            foreach (var tracker in Trackers)
            {
                tracker.Track(eventName, properties);
            }
        }
    }
}
