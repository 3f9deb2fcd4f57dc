// Stand-in for MvvmCross 5.1 (not served): null-safe raising of events.
using System;

namespace MvvmCross.Platform
{
    public static class MvxDelegateExtensionMethods
    {
        /// <summary>
        /// Without arguments the handlers get empty ones. Where MvvmCross.Platform.Core is also
        /// imported, a call without arguments takes that namespace's Raise, which does the same.
        /// </summary>
        public static void Raise(this EventHandler eventHandler, object sender, EventArgs args = null)
        {
            eventHandler?.Invoke(sender, args ?? EventArgs.Empty);
        }

        public static void Raise<T>(this EventHandler<T> eventHandler, object sender, T args)
        {
            eventHandler?.Invoke(sender, args);
        }
    }
}
