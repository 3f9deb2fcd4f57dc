/*
 * Filters log messages by level and leaves the writing to subclasses, which implement both
 * WriteLog overloads; the level is fixed at construction.
 */
using System;

namespace CyveZo.XPlatform.Logging
{
    /// <summary>
    /// A logger that passes on the messages at or above its level to WriteLog.
    /// </summary>
    public abstract class LoggerBase
    {
        protected LoggerBase(LogLevel logLevel)
        {
            LogLevel = logLevel;
        }

        public LogLevel LogLevel { get; }

        public void Log(LogLevel logLevel, string message)
        {
            // Levels compare in enum order with Trace lowest, so a logger at Warn passes Warn,
            // Error and Fatal and drops Trace, Debug and Info.
            if (logLevel >= LogLevel)
            {
                WriteLog(logLevel, message);
            }
        }

        public void Log(LogLevel logLevel, Exception ex, string message)
        {
            if (logLevel >= LogLevel)
            {
                WriteLog(logLevel, ex, message);
            }
        }

        public abstract void WriteLog(LogLevel logLevel, string message);

        public abstract void WriteLog(LogLevel logLevel, Exception ex, string message);
    }
}
