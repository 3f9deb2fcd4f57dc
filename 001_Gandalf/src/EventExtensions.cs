using System;
using System.ComponentModel;

namespace Gandalf
{
    /// <summary>
    /// Raises an event only when someone listens, so callers need no null check.
    /// </summary>
    public static class EventExtensions
    {
        /// <summary>
        /// Raises with empty arguments.
        /// </summary>
        public static void Raise(this EventHandler handler, object sender)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }

        public static void Raise<T>(this EventHandler handler, object sender, T args) where T : EventArgs
        {
            handler?.Invoke(sender, args);
        }

        public static void Raise<T>(this EventHandler<T> handler, object sender, T args)
        {
            handler?.Invoke(sender, args);
        }

        /// <summary>
        /// Tells the listeners that the named property changed.
        /// </summary>
        public static void Raise(this PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }
    }
}
