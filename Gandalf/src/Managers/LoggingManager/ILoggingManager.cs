using System.Collections.Generic;
using Common.Logging;

namespace Gandalf.Managers.LoggingManager
{
    /// <summary>
    /// Controls where logs go and at which level.
    /// </summary>
    public interface ILoggingManager
    {
        /// <summary>
        /// Occurs when log state changes.
        /// </summary>
        event System.EventHandler LogStateChanged;

        /// <summary>
        /// Gets the log files.
        /// </summary>
        /// <returns>The log files.</returns>
        IEnumerable<string> GetLogFiles();

        /// <summary>
        /// Shares the logs via email to predefined address.
        /// </summary>
        void ShareLogs();

        /// <summary>
        /// These settings can be changed one by one; UpdateLoggingState changes any of them at
        /// once.
        /// </summary>
        bool LogToFile { set; get; }
        bool LogToConsole { set; get; }
        LogLevel LogLevel { set; get; }

        /// <summary>
        /// Updates the logging state.
        /// </summary>
        /// <param name="logToConsole">Log to console.</param>
        /// <param name="logToFile">Log to file.</param>
        /// <param name="logLevel">Log level.</param>
        void UpdateLoggingState(bool? logToConsole, bool? logToFile, string logLevel);
    }
}
