/*
 * Routes an exception to both logging channels. It writes a warning to the given logger and
 * records an Error-level entry with the Cloud source in the LogManager, both under the same title.
 * The ServiceException overload first wraps the exception in a plain Exception carrying its
 * formatted message, with the original as the inner exception.
 */
using System;
using CyveZo.XPlatform.Helpers;
using CyveZo.App.Common.ErrorHandling;
using CyveZo.App.Common.Logging;

namespace CyveZo.App.Cloud.Extensions
{
    public static class ExceptionExtensions
    {
        public static void LogException(this Exception ex, LogManager logManager, ILogger logger, string title)
        {
            logger.Warn(ex, title);
            logManager.LogError(ex, MessageLevel.Error, LogSource.Cloud, title);
        }

        public static void LogException(this ServiceException svcEx, LogManager logManager, ILogger logger, string title)
        {
            var ex = new Exception(svcEx.ToFormattedMessage(), svcEx);
            ex.LogException(logManager, logger, title);
        }
    }
}
