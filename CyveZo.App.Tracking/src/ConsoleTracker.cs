/*
 * Writes tracked events as text through an IDebug sink, but only after SetEnabledAsync has
 * switched it on, because it starts disabled. All three Event overloads end in the dictionary
 * overload, which prints the event name followed by one indented line per key-value pair. The
 * parameterless constructor uses Debug, whose methods all have empty bodies, so text appears only
 * when another IDebug is passed in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.App.Tracking
{
    public class ConsoleTracker : INativeTracker
    {
        private readonly IDebug _debug;
        /// <summary>
        /// False until SetEnabledAsync runs; Event checks it before building any text.
        /// </summary>
        private bool _enabled;

        public ConsoleTracker()
            : this(new Debug())
        {

        }

        public ConsoleTracker(IDebug debug)
        {
            _debug = debug;
        }

        public void Event(IEventType eventType)
        {
            Event(eventType, null);
        }

        public void Event(IEventType eventType, string key, string value)
        {
            Event(eventType, new Dictionary<string, string>{ {key, value } });
        }

        public void Event(IEventType eventType, Dictionary<string, string> eventData)
        {
            if (_enabled)
            {
                string eventTracked = string.Empty;
                if (eventData != null)
                {
                    // For {a=1, b=2} this gives "a = 1", a newline plus four spaces, then "b = 2";
                    // the next step adds one more such break in front, so each pair sits on its
                    // own indented line under "Tracking: Event Name".
                    eventTracked = string.Join(System.Environment.NewLine + "    ", eventData.Select(data => data.Key + " = " + data.Value));
                    // An empty dictionary joins to an empty string, so only the header line is
                    // written.
                    if (!string.IsNullOrEmpty(eventTracked))
                    {
                        eventTracked = System.Environment.NewLine + "    " + eventTracked;
                    }
                }
                _debug.WriteLine("Tracking: Event " + eventType.Name + eventTracked);
            }
        }

        public void Initialize()
        {
        }

        public Task<NativeTrackerEnabled> IsEnabledAsync()
        {
            _debug.WriteLine("Tracking: IsEnabledAsync");
            return Task.FromResult(_enabled ? NativeTrackerEnabled.Enabled : NativeTrackerEnabled.Disabled);
        }

        public Task SetEnabledAsync(NativeTrackerEnabled enabled)
        {
            _debug.WriteLine($"Tracking: {nameof(SetEnabledAsync)}: {enabled}");
            // Every value except Disabled turns output on, including Unknown and OfflineOnly;
            // MultiTracker sends Unknown when tracking is on.
            _enabled = enabled != NativeTrackerEnabled.Disabled;
            return Task.FromResult<object>(null);
        }
    }

    class Debug : IDebug
    {
        public void Assert(bool condition)
        {
        }
        public void Assert(bool condition, string message)
        {
        }
        public void WriteLine(object value)
        {
        }
        public void WriteLine(string message)
        {
        }

        public void WriteLine(string format, params object[] args)
        {
        }
        public void WriteLineIf(bool condition, string message)
        {
        }
    }
}
