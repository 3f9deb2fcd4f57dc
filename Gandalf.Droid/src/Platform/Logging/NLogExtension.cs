/*
 * Maps the app's own log levels onto NLog levels one to one. The exceptions are All and any
 * unlisted value, which map to Off, matching LoggingManager's use of All as "logging disabled".
 */
using global::Common.Logging;
using NLog;
using Persistence;

namespace Gandalf.Droid.Platform.Logging
{
    internal static class NLogExtension
    {
        public static NLog.LogLevel ToNLogLevel(this global::Common.Logging.LogLevel level)
        {
            switch (level)
            {
                // All becomes Off rather than the lowest level.
                case global::Common.Logging.LogLevel.All: return NLog.LogLevel.Off;
                case global::Common.Logging.LogLevel.Trace: return NLog.LogLevel.Trace;
                case global::Common.Logging.LogLevel.Debug: return NLog.LogLevel.Debug;
                case global::Common.Logging.LogLevel.Info: return NLog.LogLevel.Info;
                case global::Common.Logging.LogLevel.Warn: return NLog.LogLevel.Warn;
                case global::Common.Logging.LogLevel.Error: return NLog.LogLevel.Error;
                case global::Common.Logging.LogLevel.Fatal: return NLog.LogLevel.Fatal;
                default: return NLog.LogLevel.Off;
            }
        }
    }
}
