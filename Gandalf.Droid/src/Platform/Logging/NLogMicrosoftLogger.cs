/*
 * Adapts Microsoft.Extensions.Logging's ILogger onto an NLog logger named by category, so code
 * written against that interface writes into whatever NLog configuration is current. The generic
 * form uses the type's short name as its category. Scopes are accepted but not recorded.
 */
using System;
using Microsoft.Extensions.Logging;
using NLog;

namespace Gandalf.Droid.Platform.Logging
{
    public class NLogMicrosoftLogger<T> : NLogMicrosoftLogger, ILogger<T>
    {
        /// <summary>
        /// Uses Name, not FullName, so types with the same name in different namespaces share one
        /// NLog logger.
        /// </summary>
        public NLogMicrosoftLogger() : base(typeof(T).Name)
        {
        }
    }

    public class NLogMicrosoftLogger: Microsoft.Extensions.Logging.ILogger
    {
        private NLog.ILogger Logger { get; }

        public NLogMicrosoftLogger(string categoryName)
        {
            Logger = NLog.LogManager.GetLogger(categoryName);
        }

        /// <summary>
        /// The message is built by calling formatter with the state and exception. Trace and Debug
        /// drop the exception object, while the other levels pass it to NLog.
        /// </summary>
        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter)
        {
            switch (logLevel)
            {
                case Microsoft.Extensions.Logging.LogLevel.Trace:
                    Logger.Trace(formatter(state, exception));
                    break;
                case Microsoft.Extensions.Logging.LogLevel.Debug:
                    Logger.Debug(formatter(state, exception));
                    break;
                case Microsoft.Extensions.Logging.LogLevel.Information:
                    Logger.Info(exception, formatter(state, exception));
                    break;
                case Microsoft.Extensions.Logging.LogLevel.Warning:
                    Logger.Warn(exception, formatter(state, exception));
                    break;
                case Microsoft.Extensions.Logging.LogLevel.Error:
                    Logger.Error(exception, formatter(state, exception));
                    break;
                case Microsoft.Extensions.Logging.LogLevel.Critical:
                    Logger.Fatal(exception, formatter(state, exception));
                    break;
                case Microsoft.Extensions.Logging.LogLevel.None:
                    // None is still written, at Info level, even though IsEnabled(None) returns
                    // false. Values outside the enum are ignored.
                    Logger.Info(formatter(state, exception));
                    break;
            }
        }

        /// <summary>
        /// Defers to the NLog logger's flags, which follow the current NLog configuration. For
        /// example, with a Warn-to-Fatal rule, Information returns false and Error returns true.
        /// </summary>
        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
        {
            switch (logLevel)
            {
                case Microsoft.Extensions.Logging.LogLevel.Trace:
                    return Logger.IsTraceEnabled;

                case Microsoft.Extensions.Logging.LogLevel.Debug:
                    return Logger.IsDebugEnabled;

                case Microsoft.Extensions.Logging.LogLevel.Information:
                    return Logger.IsInfoEnabled;

                case Microsoft.Extensions.Logging.LogLevel.Warning:
                    return Logger.IsWarnEnabled;

                case Microsoft.Extensions.Logging.LogLevel.Error:
                    return Logger.IsErrorEnabled;

                case Microsoft.Extensions.Logging.LogLevel.Critical:
                    return Logger.IsFatalEnabled;

                case Microsoft.Extensions.Logging.LogLevel.None:
                    return false;

                default:
                    // Any value outside the enum throws instead of returning false.
                    throw new InvalidOperationException("Unhandled type of LogLevel");
            }
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            // Returns a fresh no-op disposable, so disposing a scope has no effect and nothing
            // about the scope reaches the log.
            return new DisposableStub();
        }
    }

    internal class DisposableStub : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
