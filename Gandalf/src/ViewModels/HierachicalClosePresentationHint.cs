/*
 * Presentation hint that carries the view model to close, set once in the constructor and read by
 * a presenter.
 */
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels
{
    public class HierachicalClosePresentationHint : MvxPresentationHint
    {
        public HierachicalClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; private set; }
    }
}
