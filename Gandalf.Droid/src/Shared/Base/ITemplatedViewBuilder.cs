/*
 * Declares one hook that prepares a bindable Android view for a source object.
 */
using Android.Views;

namespace Gandalf.Droid.Shared.Base
{
    public interface ITemplatedViewBuilder
    {
        void PrepareTemplatedView(View bindableView, object source);
    }
}
