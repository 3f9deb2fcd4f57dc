/*
 * Stores the logging level, file output and console output as user settings through extension
 * methods on the persistence manager, and exposes them through an abstract base manager.
 * Subclasses supply the persistence manager, the log-file listing and sharing. The base reads and
 * writes each setting through persistence on every access without caching, and raises
 * LogStateChanged only when a stored value actually changes. UpdateLoggingState applies several
 * optional changes in one call and raises the event at most once.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Persistence;

namespace Gandalf.Managers.LoggingManager
{
    internal static class LoggingPersistenceExtensions
    {
        const string KeyLoggingLevel = "settings.loggingLevel";
        const string KeyLoggingToFile = "settings.loggingToFile";
        const string KeyLoggingToConsole = "settings.loggingToConsole";

        internal static void SetLoggingLevel(
            this IPersistenceManager persistenceManager,
            LogLevel level)
        {
            // The level is stored by its enum name, which GetLoggingLevel parses back.
            persistenceManager.SetUserSetting(KeyLoggingLevel, level.ToString());
        }

        internal static LogLevel GetLoggingLevel(
            this IPersistenceManager persistenceManager)
        {
            // With no stored value the level defaults to Trace; Enum.Parse throws if the stored
            // text is not a LogLevel member name.
            string storedValue =
                persistenceManager.GetUserSettingAsString(KeyLoggingLevel, LogLevel.Trace.ToString());
            return (LogLevel)Enum.Parse(typeof(LogLevel), storedValue);

        }

        internal static bool GetLoggingToFile(
            this IPersistenceManager persistenceManager)
        {
            bool defaultValue = false;
            return persistenceManager.GetUserSettingAsBool(
                KeyLoggingToFile, defaultValue);
        }

        internal static void SetLoggingToFile(
            this IPersistenceManager persistenceManager,
            bool log)
        {
            persistenceManager.SetUserSetting(KeyLoggingToFile, log);
        }

        internal static bool GetLoggingToConsole(
            this IPersistenceManager persistenceManager)
        {
            bool defaultValue = false;
            return persistenceManager.GetUserSettingAsBool(
                KeyLoggingToConsole, defaultValue);
        }

        internal static void SetLoggingToConsole(
            this IPersistenceManager persistenceManager,
            bool log)
        {
            persistenceManager.SetUserSetting(KeyLoggingToConsole, log);
        }
    }

    public abstract class BaseLoggingManager : ILoggingManager
    {
        public abstract IPersistenceManager GetPersistenceManager();

        public abstract IEnumerable<string> GetLogFiles();

        public abstract void ShareLogs();

        public bool LogToFile
        {
            get
            {
                return (GetPersistenceManager().GetLoggingToFile());
            }
            set
            {
                // Comparing first means assigning the stored value writes nothing and raises no
                // event; the same holds for LogToConsole and LogLevel.
                if (value != GetPersistenceManager().GetLoggingToFile())
                {
                    GetPersistenceManager().SetLoggingToFile(value);
                    LogStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool LogToConsole
        {
            get
            {
                return (GetPersistenceManager().GetLoggingToConsole());
            }
            set
            {
                if (value != GetPersistenceManager().GetLoggingToConsole())
                {
                    GetPersistenceManager().SetLoggingToConsole(value);
                    LogStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public LogLevel LogLevel
        {
            get
            {
                return (GetPersistenceManager().GetLoggingLevel());
            }
            set
            {
                if (value != GetPersistenceManager().GetLoggingLevel())
                {
                    GetPersistenceManager().SetLoggingLevel(value);
                    LogStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public string GetLogFileName()
        {
            // Uses local time to the second, as year_month_day_hour_minute_second.log, so two
            // names requested within the same second are equal.
            return DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".log";
        }

        public event EventHandler LogStateChanged;

        /// <summary>
        /// NLog layout: date, time with milliseconds, logger name, level, message, then the
        /// exception with its stack trace.
        /// </summary>
        protected string NLogLayout { get { return "${date:format=yyyy-MM-dd},${date:format=HH\\:mm\\:ss.fff} ${logger} ${level} ${message} ${exception:format=ToString,StackTrace}"; } }

        /// <summary>
        /// Each argument is optional: null, or for logLevel text that is not a LogLevel name,
        /// leaves that setting alone. An argument equal to the stored value is reset to null, so
        /// afterwards a non-null argument means a change was written. E.g. (true, null, "Debug")
        /// with console already on and level Trace writes only the level and raises the event once.
        /// </summary>
        public void UpdateLoggingState(bool? logToConsole, bool? logToFile, string logLevel)
        {
            var persistence = GetPersistenceManager();

            LogLevel newLevel;
            if (logLevel != null && Enum.TryParse(logLevel, out newLevel))
            {
                if (persistence.GetLoggingLevel() != newLevel)
                {
                    persistence.SetLoggingLevel(newLevel);
                }
                else
                {
                    logLevel = null;
                }
            }
            else
            {
                logLevel = null;
            }

            if (logToConsole != null && logToConsole != persistence.GetLoggingToConsole())
            {
                persistence.SetLoggingToConsole(logToConsole.Value);
            }
            else
            {
                logToConsole = null;
            }

            if (logToFile != null && logToFile != persistence.GetLoggingToFile())
            {
                persistence.SetLoggingToFile(logToFile.Value);
            }
            else
            {
                logToFile = null;
            }

            // One event covers all changes made by this call; if nothing changed, none is raised.
            if (logLevel != null || logToConsole != null || logToFile != null)
            {
                LogStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Seven days, available to subclasses; nothing in this class reads it.
        /// </summary>
        protected TimeSpan LogfileLifetime = TimeSpan.FromDays(7);
    }
}
