/*
 * Adapts Microsoft.Extensions.Logging to NLog by creating a new NLogMicrosoftLogger for each
 * category; AddProvider discards what it is given and Dispose does nothing.
 */
using Gandalf.Droid.Platform.Logging;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace Gandalf.Cross.Logging
{
    public class NLogMicrosoftLoggerFactory : ILoggerFactory
    {
        public ILogger CreateLogger(string categoryName) => new NLogMicrosoftLogger(categoryName);

        public void AddProvider(ILoggerProvider provider)
        {
        }

        public void Dispose()
        {
        }
    }
}
