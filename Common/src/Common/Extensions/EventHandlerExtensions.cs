using System;

namespace Common.Extensions
{
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Raises the event, when anyone listens, with empty arguments.
        /// </summary>
        public static void Raise(this EventHandler eventHandler, object sender)
        {
            eventHandler?.Invoke(sender, EventArgs.Empty);
        }

        public static void Raise(this EventHandler eventHandler, object sender, EventArgs args)
        {
            eventHandler?.Invoke(sender, args);
        }

        public static void Raise<T>(this EventHandler<T> eventHandler, object sender, T args)
        {
            eventHandler?.Invoke(sender, args);
        }
    }
}
