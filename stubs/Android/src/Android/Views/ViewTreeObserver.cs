// Stand-in for Mono.Android (not served): Android.Views.ViewTreeObserver, hears about changes of a view tree.

namespace Android.Views
{
    public class ViewTreeObserver : Java.Lang.Object
    {
    }
}
