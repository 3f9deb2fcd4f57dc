using System;
using System.ComponentModel;

namespace Common
{
    /// <summary>
    /// Raising events when anyone listens. The arguments of a plain EventHandler are generic here,
    /// so that where MvvmCross.Platform is imported too, its Raise(EventHandler, object, EventArgs)
    /// is taken without ambiguity; both do the same.
    /// </summary>
    public static class EventExtensions
    {
        /// <summary>
        /// Raises the event with empty arguments.
        /// </summary>
        public static void Raise(this EventHandler eventHandler, object sender)
        {
            eventHandler?.Invoke(sender, EventArgs.Empty);
        }

        public static void Raise<T>(this EventHandler eventHandler, object sender, T args) where T : EventArgs
        {
            eventHandler?.Invoke(sender, args);
        }

        /// <summary>
        /// Tells the listeners that the property of that name has changed.
        /// </summary>
        public static void Raise(this PropertyChangedEventHandler eventHandler, object sender, string propertyName)
        {
            eventHandler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }
    }
}
