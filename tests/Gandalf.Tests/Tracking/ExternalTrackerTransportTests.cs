/*
 * Checks ExternalTrackerTransport. It reads the event records that ExternalTracker persisted,
 * hands them to a native tracker and deletes the ones it sent. MemoryEventPersistence keeps
 * records in a concurrent dictionary under "prefix.key" names. Its optional Gate blocks
 * ReadEvents, so a test can hold a transport run part-way. The second test uses that to show that
 * only one run proceeds at a time and that cancelling keeps unsent records.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.External.Persistence;
using Xunit;

namespace Gandalf.Tests.Tracking
{
    public class ExternalTrackerTransportTests
    {
        private class MemoryEventPersistence : IEventPersistence
        {
            public readonly ConcurrentDictionary<string, string> Store = new ConcurrentDictionary<string, string>();
            public ManualResetEventSlim Gate;
            public void WriteEvent(string prefix, string key, string eventRecord) => Store[prefix + "." + key] = eventRecord;
            public void DeleteEvent(string prefix, string key) => Store.TryRemove(prefix + "." + key, out _);
            public Dictionary<string, string> ReadEvents(string prefix)
            {
                Gate?.Wait();
                // Strips the prefix and its dot, so callers get back the keys they wrote.
                return Store.Where(kv => kv.Key.StartsWith(prefix + "."))
                    .ToDictionary(kv => kv.Key.Substring(prefix.Length + 1), kv => kv.Value);
            }
        }

        [Fact]
        public async Task SendsWhatTheExternalTrackerStoredAndEmptiesTheStore()
        {
            var persistence = new MemoryEventPersistence();
            var external = new ExternalTracker(persistence);
            // Sent before tracking is enabled, so it is expected never to be stored or sent.
            external.Event(new EventType("Dropped"));
            await external.SetEnabledAsync(NativeTrackerEnabled.Enabled);
            // A null value is expected to reach the native tracker as an empty string.
            external.Event(new EventType("Paired"), "side", null);
            external.Event(new EventType("Started"));

            var native = new RecordingTracker();
            Assert.True(await new ExternalTrackerTransport(persistence, native).ExecuteAsync());

            // Sorted before comparing, because the order of sending is not part of the check.
            Assert.Equal(new[] { "Paired", "Started" }, native.Events.OrderBy(e => e));
            var paired = native.Data[native.Events.IndexOf("Paired")];
            Assert.Equal(string.Empty, paired["side"]);
            Assert.Null(native.Data[native.Events.IndexOf("Started")]);
            Assert.Empty(persistence.Store);
        }

        [Fact]
        public async Task RunsOnceAtATimeAndCancelKeepsUnsentRecords()
        {
            var persistence = new MemoryEventPersistence { Gate = new ManualResetEventSlim(false) };
            // Writes one record directly under ExternalTracker.Prefix, so the transport has
            // something to send.
            persistence.WriteEvent(ExternalTracker.Prefix, "1", "{\"EventType\":\"A\"}");
            var transport = new ExternalTrackerTransport(persistence, new RecordingTracker());

            // Not awaited: the closed gate blocks ReadEvents and keeps this run in progress.
            var first = transport.ExecuteAsync();
            Assert.True(transport.IsRunning);
            // A second call while a run is in progress returns false at once.
            Assert.False(await transport.ExecuteAsync());

            // Cancel comes before the gate opens, so the run must return false and leave its one
            // record stored.
            transport.Cancel();
            persistence.Gate.Set();
            Assert.False(await first);
            Assert.False(transport.IsRunning);
            Assert.Single(persistence.Store);
        }
    }
}
