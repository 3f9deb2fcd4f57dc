// Stand-in for Mono.Android (not served): Android.Views.IViewParent, what holds a view.
namespace Android.Views
{
    public interface IViewParent
    {
        IViewParent Parent { get; }

        void RequestLayout();

        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }
}
