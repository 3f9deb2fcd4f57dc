// Stand-in for MvvmCross 5.1 (not served): null-safe raising of events.
using System;

namespace MvvmCross.Platform.Core
{
    public static class MvxDelegateExtensionMethods
    {
        public static void Raise(this EventHandler eventHandler, object sender)
        {
            eventHandler?.Invoke(sender, EventArgs.Empty);
        }
    }
}
