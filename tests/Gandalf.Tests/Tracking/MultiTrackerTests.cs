/*
 * Checks MultiTracker and ConsoleTracker. MultiTracker passes events and the enabled state on to
 * the native trackers it holds. ConsoleTracker writes events through an IDebug. RecordingTracker
 * captures what each native tracker receives. ListDebug collects the debug output into a list so
 * the exact text can be compared.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.App.Tracking;
using Xunit;

namespace Gandalf.Tests.Tracking
{
    public class MultiTrackerTests
    {
        [Fact]
        public async Task HandsEachEventToEveryTrackerWithNonNullData()
        {
            var first = new RecordingTracker();
            var second = new RecordingTracker();
            // Built with true and both trackers; the last check of this test expects the trackers'
            // enabled state to be Unknown afterwards.
            var multi = new MultiTracker(true, first, second);

            multi.Event(new EventType("Opened"));
            multi.Event(new EventType("Volume"), "left", "3");

            Assert.Equal(new[] { "Opened", "Volume" }, first.Events);
            Assert.Equal(first.Events, second.Events);
            // An event given without data reaches each tracker as an empty dictionary, not null.
            Assert.Empty(first.Data[0]);
            Assert.Equal("3", second.Data[1]["left"]);
            // Allowed tracking hands Unknown on, not Enabled.
            Assert.Equal(NativeTrackerEnabled.Unknown, await first.IsEnabledAsync());
        }

        [Fact]
        public async Task EnabledStateStopsAtTheFirstDisabledTracker()
        {
            var enabled = new RecordingTracker();
            var disabled = new RecordingTracker();
            var multi = new MultiTracker(false);
            // With no trackers held, the combined state is Enabled.
            Assert.Equal(NativeTrackerEnabled.Enabled, await multi.IsEnabledAsync());

            await multi.AddNativeTrackerAsync(enabled);
            await multi.AddNativeTrackerAsync(disabled);
            // Adding a tracker to this MultiTracker, built with false, sets that tracker to
            // Disabled.
            Assert.Equal(NativeTrackerEnabled.Disabled, enabled.Enabled);

            enabled.Enabled = NativeTrackerEnabled.Enabled;
            // Turning one tracker back on is not enough, since the combined state is Disabled
            // while any held tracker is.
            Assert.Equal(NativeTrackerEnabled.Disabled, await multi.IsEnabledAsync());

            // Setting the state on the MultiTracker sets it on each tracker it holds.
            await multi.SetEnabledAsync(NativeTrackerEnabled.Enabled);
            Assert.Equal(NativeTrackerEnabled.Enabled, await multi.IsEnabledAsync());

            await multi.RemoveNativeTrackerAsync(disabled);
            // A removed tracker is set to Disabled and receives no later events.
            Assert.Equal(NativeTrackerEnabled.Disabled, disabled.Enabled);
            multi.Event(new EventType("After"));
            Assert.Empty(disabled.Events);
            Assert.Single(enabled.Events);
        }

        [Fact]
        public async Task ConsoleTrackerWritesOnlyWhileEnabled()
        {
            var lines = new List<string>();
            var debug = new ListDebug(lines);
            var tracker = new ConsoleTracker(debug);
            tracker.Event(new EventType("Hidden"));
            // Unknown lets ConsoleTracker write: the event after this call appears and the one
            // before it does not.
            await tracker.SetEnabledAsync(NativeTrackerEnabled.Unknown);
            tracker.Event(new EventType("Shown"), "a", "1");
            // The event name and its key/value pair form one entry, with the pair on its own
            // indented line.
            Assert.Equal("Tracking: Event Shown" + System.Environment.NewLine + "    a = 1", lines[^1]);
            Assert.DoesNotContain(lines, l => l.Contains("Hidden"));
        }

        /// <summary>
        /// Only gathers text; its Assert methods do nothing.
        /// </summary>
        private class ListDebug : IDebug
        {
            private readonly List<string> _lines;
            public ListDebug(List<string> lines) => _lines = lines;
            public void Assert(bool condition) { }
            public void Assert(bool condition, string message) { }
            public void WriteLine(object value) => _lines.Add(value?.ToString());
            public void WriteLine(string message) => _lines.Add(message);
            public void WriteLine(string format, params object[] args) => _lines.Add(string.Format(format, args));
            public void WriteLineIf(bool condition, string message) { if (condition) _lines.Add(message); }
        }
    }
}
