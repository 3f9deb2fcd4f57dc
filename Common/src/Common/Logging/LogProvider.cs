/*
 * Hands out loggers that find their real logger late. The LogManager getter always returns one
 * shared Deferred manager. Each of that manager's loggers resolves through whatever was last
 * assigned to LogManager, and it reads that assignment on every logging call. A logger keeps the
 * manager it used last and that manager's logger, and asks again only when the assignment has
 * changed. Until a manager is set, or after null is set, logging calls do nothing.
 */
using System;

namespace Common.Logging
{
    /// <summary>
    /// Where the libraries get their loggers. Loggers are usually taken in static fields before the
    /// app sets its <see cref="LogManager"/>, so each one asks the current manager at every call.
    /// </summary>
    public static class LogProvider
    {
        /// <summary>
        /// Holds only the manager the setter stores. The getter never returns this field.
        /// DeferredLogger.Target reads it on every call.
        /// </summary>
        private static ILogManager _current;

        /// <summary>
        /// Reading this gives back the deferred manager, not the value that was set. Setting a new
        /// manager therefore redirects every logger handed out earlier.
        /// </summary>
        public static ILogManager LogManager
        {
            get => Deferred.Instance;
            set => _current = value;
        }

        private class Deferred : ILogManager
        {
            public static readonly Deferred Instance = new Deferred();

            /// <summary>
            /// Each call builds a new DeferredLogger, and nothing is cached here. Each logger
            /// caches its own target on its first call after a manager is set.
            /// </summary>
            public ILogger GetLogger(Type type) => new DeferredLogger(type);

            public ILogger GetLogger<T>() => new DeferredLogger(typeof(T));
        }

        /// <summary>
        /// Forwards to the logger of the manager set at the time of the call; without one, the
        /// message is dropped.
        /// </summary>
        private class DeferredLogger : ILogger
        {
            private readonly Type _type;
            private ILogManager _manager;
            private ILogger _logger;

            public DeferredLogger(Type type) => _type = type;

            private ILogger Target
            {
                get
                {
                    // Reads the field once, so the null check, the comparison and the fetch all
                    // use the same manager.
                    var manager = _current;
                    if (manager == null)
                    {
                        // With no manager, the message and its arguments are never passed on. A
                        // LogArgumentDeferred argument is therefore never rendered.
                        return null;
                    }
                    // The check is by reference, so an equal but distinct manager is still asked.
                    // For example, after setting A and then B, the next call asks
                    // B.GetLogger(_type) once. Later calls reuse that logger until the setting
                    // changes again.
                    if (!ReferenceEquals(manager, _manager))
                    {
                        _logger = manager.GetLogger(_type);
                        _manager = manager;
                    }
                    return _logger;
                }
            }

            /// <summary>
            /// Target is evaluated on each call, so the first call after a new manager is set goes
            /// to the new manager.
            /// </summary>
            public void Trace(string msg, params object[] args) => Target?.Trace(msg, args);
            public void Trace(Exception ex, string msg, params object[] args) => Target?.Trace(ex, msg, args);
            public void Trace(IFormatProvider fmt, string msg, params object[] args) => Target?.Trace(fmt, msg, args);
            public void Trace(Exception ex, IFormatProvider fmt, string msg, params object[] args) => Target?.Trace(ex, fmt, msg, args);
            public void Debug(string msg, params object[] args) => Target?.Debug(msg, args);
            public void Debug(Exception ex, string msg, params object[] args) => Target?.Debug(ex, msg, args);
            public void Debug(IFormatProvider fmt, string msg, params object[] args) => Target?.Debug(fmt, msg, args);
            public void Debug(Exception ex, IFormatProvider fmt, string msg, params object[] args) => Target?.Debug(ex, fmt, msg, args);
            public void Info(string msg, params object[] args) => Target?.Info(msg, args);
            public void Info(Exception ex, string msg, params object[] args) => Target?.Info(ex, msg, args);
            public void Info(IFormatProvider fmt, string msg, params object[] args) => Target?.Info(fmt, msg, args);
            public void Info(Exception ex, IFormatProvider fmt, string msg, params object[] args) => Target?.Info(ex, fmt, msg, args);
            public void Warn(string msg, params object[] args) => Target?.Warn(msg, args);
            public void Warn(Exception ex, string msg, params object[] args) => Target?.Warn(ex, msg, args);
            public void Warn(IFormatProvider fmt, string msg, params object[] args) => Target?.Warn(fmt, msg, args);
            public void Warn(Exception ex, IFormatProvider fmt, string msg, params object[] args) => Target?.Warn(ex, fmt, msg, args);
            public void Error(string msg, params object[] args) => Target?.Error(msg, args);
            public void Error(Exception ex, string msg, params object[] args) => Target?.Error(ex, msg, args);
            public void Error(IFormatProvider fmt, string msg, params object[] args) => Target?.Error(fmt, msg, args);
            public void Error(Exception ex, IFormatProvider fmt, string msg, params object[] args) => Target?.Error(ex, fmt, msg, args);
            public void Fatal(string msg, params object[] args) => Target?.Fatal(msg, args);
            public void Fatal(Exception ex, string msg, params object[] args) => Target?.Fatal(ex, msg, args);
            public void Fatal(IFormatProvider fmt, string msg, params object[] args) => Target?.Fatal(fmt, msg, args);
            public void Fatal(Exception ex, IFormatProvider fmt, string msg, params object[] args) => Target?.Fatal(ex, fmt, msg, args);
        }
    }
}
