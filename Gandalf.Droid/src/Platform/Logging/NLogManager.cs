/*
 * Adapts NLog to the app's ILogger abstraction. NLogManager asks NLog for a logger named after the
 * type's full name and wraps it in NLogWrapper. NLogWrapper passes every call straight through:
 * there are six levels, each with four overloads covering a plain message, an exception, a format
 * provider, or both.
 */
using System;
using Common.Logging;

namespace Gandalf.Droid.Platform.Logging
{
    /// <summary>
    /// Implementation of <see cref="ILogManager"/> for wrapping the NLog framework.
    /// </summary>
    public class NLogManager : ILogManager
    {
        /// <summary>
        /// For example, typeof(AppStateDroidManager) gives the logger name
        /// "Gandalf.Droid.Platform.AppState.AppStateDroidManager", which NLog rules can match by
        /// name.
        /// </summary>
        public ILogger GetLogger(Type type)
        {
            return new NLogWrapper(NLog.LogManager.GetLogger(type.FullName));
        }

        /// <summary>
        /// Generic form of the same lookup; both forms create a new wrapper on every call.
        /// </summary>
        public ILogger GetLogger<T>()
        {
            return new NLogWrapper(NLog.LogManager.GetLogger(typeof(T).FullName));
        }
    }

    /// <summary>
    /// Wraps a NLog.Logger and forwards logger invocation.
    /// </summary>
    internal class NLogWrapper : ILogger
    {
        /// <summary>
        /// The wrapped NLog logger, set once by the constructor and used by every forwarding
        /// method.
        /// </summary>
        private NLog.ILogger logger;

        public NLogWrapper(NLog.ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Returns the array unchanged, so arguments reach NLog exactly as passed, including a null
        /// array.
        /// </summary>
        private object[] Wrap(object[] o)
        {
            return o;
        }

        /// <summary>
        /// NLog, not this wrapper, formats the message template with its arguments, so a message
        /// below the configured minimum level costs no formatting.
        /// </summary>
        public void Debug(string msg, params object[] args)
        {
            logger.Debug(msg, Wrap(args));
        }

        /// <summary>
        /// The exception goes to NLog separately from the message, so layouts that render
        /// exceptions can show its details.
        /// </summary>
        public void Debug(Exception ex, string msg, params object[] args)
        {
            logger.Debug(ex, msg, Wrap(args));
        }

        /// <summary>
        /// The format provider controls how NLog renders the arguments, such as number and date
        /// formatting for a culture.
        /// </summary>
        public void Debug(IFormatProvider fmt, string msg, params object[] args)
        {
            logger.Debug(fmt, msg, Wrap(args));
        }

        public void Debug(Exception ex, IFormatProvider fmt, string msg, params object[] args)
        {
            logger.Debug(ex, fmt, msg, Wrap(args));
        }

        /// <summary>
        /// Error and the remaining levels forward the same way; only the NLog method called
        /// differs.
        /// </summary>
        public void Error(string msg, params object[] args)
        {
            logger.Error(msg, Wrap(args));
        }

        public void Error(Exception ex, string msg, params object[] args)
        {
            logger.Error(ex, msg, Wrap(args));
        }

        public void Error(IFormatProvider fmt, string msg, params object[] args)
        {
            logger.Error(fmt, msg, Wrap(args));
        }

        public void Error(Exception ex, IFormatProvider fmt, string msg, params object[] args)
        {
            logger.Error(ex, fmt, msg, Wrap(args));
        }

        public void Fatal(string msg, params object[] args)
        {
            logger.Fatal(msg, Wrap(args));
        }

        public void Fatal(Exception ex, string msg, params object[] args)
        {
            logger.Fatal(ex, msg, Wrap(args));
        }

        public void Fatal(IFormatProvider fmt, string msg, params object[] args)
        {
            logger.Fatal(fmt, msg, Wrap(args));
        }

        public void Fatal(Exception ex, IFormatProvider fmt, string msg, params object[] args)
        {
            logger.Fatal(ex, fmt, msg, Wrap(args));
        }

        public void Info(string msg, params object[] args)
        {
            logger.Info(msg, Wrap(args));
        }

        public void Info(Exception ex, string msg, params object[] args)
        {
            logger.Info(ex, msg, Wrap(args));
        }

        public void Info(IFormatProvider fmt, string msg, params object[] args)
        {
            logger.Info(fmt, msg, Wrap(args));
        }

        public void Info(Exception ex, IFormatProvider fmt, string msg, params object[] args)
        {
            logger.Info(ex, fmt, msg, Wrap(args));
        }

        public void Trace(string msg, params object[] args)
        {
            logger.Trace(msg, Wrap(args));
        }

        public void Trace(Exception ex, string msg, params object[] args)
        {
            logger.Trace(ex, msg, Wrap(args));
        }

        public void Trace(IFormatProvider fmt, string msg, params object[] args)
        {
            logger.Trace(fmt, msg, Wrap(args));
        }

        public void Trace(Exception ex, IFormatProvider fmt, string msg, params object[] args)
        {
            logger.Trace(ex, fmt, msg, Wrap(args));
        }

        public void Warn(string msg, params object[] args)
        {
            logger.Warn(msg, Wrap(args));
        }

        public void Warn(Exception ex, string msg, params object[] args)
        {
            logger.Warn(ex, msg, Wrap(args));
        }

        public void Warn(IFormatProvider fmt, string msg, params object[] args)
        {
            logger.Warn(fmt, msg, Wrap(args));
        }

        public void Warn(Exception ex, IFormatProvider fmt, string msg, params object[] args)
        {
            // The exception comes first and the provider second, matching the argument order of
            // NLog's own overload.
            logger.Warn(ex, fmt, msg, Wrap(args));
        }
    }
}
