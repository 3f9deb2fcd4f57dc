// Stand-in for MvvmCross 5.1 (not served): what hands out the layout inflater of a screen.
using Android.Views;

namespace MvvmCross.Binding.Droid.Views
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }
}
