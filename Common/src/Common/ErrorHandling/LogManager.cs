using System;
using Common.Logging;

namespace Common.ErrorHandling
{
    /// <summary>
    /// Takes the messages meant for the user: each is logged, then handed to the presenter the app
    /// gave (none when it gave null).
    /// </summary>
    public class LogManager
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<LogManager>();

        private readonly Action<MessageLevel, string, string> _presenter;

        public LogManager(Action<MessageLevel, string, string> presenter)
        {
            _presenter = presenter;
        }

        public void PresentMessage(MessageLevel level, LogSource source, string title, string message)
        {
            if (level == MessageLevel.Error)
            {
                Logger.Error("{0}: {1} - {2}", source, title, message);
            }
            else
            {
                Logger.Info("{0}: {1} - {2}", source, title, message);
            }
            _presenter?.Invoke(level, title, message);
        }

        /// <summary>
        /// Tells the user of a fault: it is logged, then its message handed to the presenter under
        /// the name of its source.
        /// </summary>
        public void PresentException(Exception exception, MessageLevel level, LogSource source)
        {
            LogError(exception, level, source, exception.Message);
            _presenter?.Invoke(level, source.ToString(), exception.Message);
        }

        /// <summary>
        /// Logs a fault that the user is not shown.
        /// </summary>
        public void LogError(Exception exception, MessageLevel level, LogSource source, string message)
        {
            if (level == MessageLevel.Error)
            {
                Logger.Error(exception, "{0}: {1}", source, message);
            }
            else
            {
                Logger.Info(exception, "{0}: {1}", source, message);
            }
        }
    }
}
