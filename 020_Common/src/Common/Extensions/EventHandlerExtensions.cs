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
    }
}
