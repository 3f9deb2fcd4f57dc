/*
 * Gives activities built on FixedMvxFragmentActivity a ViewModel typed as TViewModel, stored in
 * the untyped base ViewModel.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;

namespace Gandalf.Droid.Cross.Android10Fix
{
    public abstract class FixedMvxActivity<TViewModel> : FixedMvxFragmentActivity, IMvxAndroidView<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get
            {
                // Throws InvalidCastException if the base holds another model type.
                return (TViewModel)base.ViewModel;
            }

            set
            {
                base.ViewModel = value;
            }
        }
    }
}
