/*
 * Adapts MvvmCross trace calls to the Common.Logging logger. Every overload funnels into the
 * params overload, which puts the tag and a space in front of the message and maps Error,
 * Diagnostic and Warning to the logger's Error, Trace and Warn. Any other level value writes
 * nothing.
 */
namespace Gandalf.Cross.Logging
{
    using System;
    using global::Common.Logging;
    using static global::Common.Logging.LogProvider;
    using MvvmCross.Platform.Platform;

    /// <summary>
    /// The interface for tracing logging points throughout your code.
    /// </summary>
    public class MvxLogger : IMvxTrace
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<MvxLogger>();

        public void Trace(MvxTraceLevel level, string tag, Func<string> message)
        {
            // The delegate is invoked right away, even when the level turns out to be one that
            // writes nothing.
            this.Trace(level, tag, message.Invoke());
        }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
            this.Trace(level, tag, message, null);
        }

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            switch (level)
            {
                case MvxTraceLevel.Error:
                    logger.Error(tag + " " + message, args);
                    break;

                case MvxTraceLevel.Diagnostic:
                    logger.Trace(tag + " " + message, args);
                    break;

                case MvxTraceLevel.Warning:
                    logger.Warn(tag + " " + message, args);
                    break;
            }
        }
    }
}
