// Stand-in for Microsoft.AppCenter.Crashes (not served): crash and error reporting.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Errors are accepted once Crashes has been started and while it is enabled; they are kept
    /// as unsent logs, since there is nowhere to send them.
    /// </summary>
    public class Crashes
    {
        private static volatile bool _enabled = true;
        private static readonly List<Exception> Logs = new List<Exception>();

        private Crashes()
        {
        }

        internal static IReadOnlyList<Exception> UnsentErrors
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

        public static void TrackError(Exception exception)
        {
            if (!_enabled || !AppCenter.IsStarted(typeof(Crashes)))
            {
                return;
            }
            lock (Logs)
            {
                Logs.Add(exception);
            }
        }
    }
}
