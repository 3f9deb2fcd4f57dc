// Stand-in for MvvmCross 5.1 (not served): a request a view model sends to its view.
using System;
using MvvmCross.Platform.WeakSubscription;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxInteraction
    {
        event EventHandler Requested;
    }

    public class MvxInteraction : IMvxInteraction
    {
        public event EventHandler Requested;

        public void Raise()
        {
            Requested?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class MvxInteractionExtensions
    {
        /// <summary>
        /// Listens to the interaction's requests without keeping the listener alive.
        /// </summary>
        public static IDisposable WeakSubscribe(this IMvxInteraction interaction, EventHandler<EventArgs> handler)
        {
            return new MvxWeakEventSubscription<IMvxInteraction, EventArgs>(interaction, nameof(IMvxInteraction.Requested), handler);
        }
    }
}
