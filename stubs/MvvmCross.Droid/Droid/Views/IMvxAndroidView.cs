// Stand-in for MvvmCross 5.1 (not served): an Android screen bound to a view model.
using Android.Content;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;

namespace MvvmCross.Droid.Views
{
    public interface IMvxStartActivityForResult
    {
        void MvxInternalStartActivityForResult(Intent intent, int requestCode);
    }

    public interface IMvxAndroidView : IMvxView, IMvxLayoutInflaterHolder, IMvxStartActivityForResult, IMvxBindingContextOwner
    {
    }

    public interface IMvxAndroidView<TViewModel> : IMvxAndroidView
        where TViewModel : class, IMvxViewModel
    {
        new TViewModel ViewModel { get; set; }
    }
}
