/*
 * Checks the static SimpleTrackerProvider, which passes each Track call on to its registered
 * trackers. ListTracker turns every call into a string, so the order and form of the calls can be
 * compared. The provider is static, so the test removes each registration it added.
 */
using System.Collections.Generic;
using Cyvezo.App.SimpleTracker;
using Xunit;

namespace Gandalf.Tests.Tracking
{
    public class SimpleTrackerProviderTests
    {
        private class ListTracker : ISimpleTracker
        {
            public readonly List<string> Seen = new List<string>();
            public void Track(string eventName) => Seen.Add(eventName);
            public void Track(string eventName, string key, string value) => Seen.Add(eventName + ":" + key + "=" + value);
            public void Track(string eventName, IDictionary<string, string> values) => Seen.Add(eventName + ":" + values.Count);
        }

        [Fact]
        public void HandsEachEventToItsTrackersInOrderUntilRemoved()
        {
            var tracker = new ListTracker();
            SimpleTrackerProvider.AddTracker(tracker);
            // Added twice, the tracker receives start twice, so duplicate registrations are kept.
            SimpleTrackerProvider.AddTracker(tracker);
            SimpleTrackerProvider.Track("start");
            // One remove takes out one registration: volume still arrives once, and after the
            // second remove gone does not arrive.
            SimpleTrackerProvider.RemoveTracker(tracker);
            SimpleTrackerProvider.Track("volume", "left", "2");
            SimpleTrackerProvider.RemoveTracker(tracker);
            SimpleTrackerProvider.Track("gone", new Dictionary<string, string>());

            Assert.Equal(new[] { "start", "start", "volume:left=2" }, tracker.Seen);
        }
    }
}
