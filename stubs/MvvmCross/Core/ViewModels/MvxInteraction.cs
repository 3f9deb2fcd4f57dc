// Stand-in for MvvmCross 5.1 (not served): a request a view model sends to its view.
using System;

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
}
