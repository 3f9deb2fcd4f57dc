// Stand-in for Microsoft.AppCenter.Analytics (not served): event tracking.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Events are accepted once Analytics has been started and while it is enabled; they are
    /// kept as unsent logs, since there is nowhere to send them.
    /// </summary>
    public class Analytics
    {
        private static volatile bool _enabled = true;
        private static readonly List<KeyValuePair<string, IDictionary<string, string>>> Logs =
            new List<KeyValuePair<string, IDictionary<string, string>>>();

        private Analytics()
        {
        }

        internal static IReadOnlyList<KeyValuePair<string, IDictionary<string, string>>> UnsentLogs
        {
            get
            {
                lock (Logs)
                {
                    return Logs.ToArray();
                }
            }
        }

        public static Task<bool> IsEnabledAsync()
        {
            return Task.FromResult(_enabled);
        }

        public static Task SetEnabledAsync(bool enabled)
        {
            _enabled = enabled;
            return Task.CompletedTask;
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!_enabled || !AppCenter.IsStarted(typeof(Analytics)))
            {
                return;
            }
            lock (Logs)
            {
                Logs.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
            }
        }
    }
}
