/*
 * Sends an exception both to an ILogger as a warning and to the LogManager as an error tagged with
 * the Cloud source. ServiceException instances are first wrapped in a plain Exception whose
 * message is the service exception's formatted text. Which overload runs depends on the variable's
 * declared type, so a ServiceException held as Exception skips the formatting.
 */
namespace Cloud.Extensions
{
using System;
using Common.ErrorHandling;
using Common.Logging;
using CyveZo.XPlatform.Helpers;

    public static class ExceptionExtensions
    {

        public static void LogException(this Exception ex, LogManager logManager, ILogger logger, string title)
        {
            logger.Warn(ex, title);
            logManager.LogError(ex, MessageLevel.Error, LogSource.Cloud, title);
        }

        public static void LogException(this ServiceException svcEx, LogManager logManager, ILogger logger, string title)
        {
            var exception = new Exception(svcEx.ToFormattedMessage(), svcEx);
            exception.LogException(logManager, logger, title);
        }
    }

}
