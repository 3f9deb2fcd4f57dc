using Android.Content;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Cross.Android10Fix
{
    /// <summary>
    /// The base context of the fixed activities. Their layouts are inflated through their binding
    /// context (SetContentView), so the wrapper leaves every call to the context it wraps.
    /// </summary>
    public class FixedContextWrapper : ContextWrapper
    {
        private FixedContextWrapper(Context baseContext) : base(baseContext)
        {
        }

        public static ContextWrapper Wrap(Context baseContext, IMvxLayoutInflaterHolder layoutInflaterHolder)
        {
            return new FixedContextWrapper(baseContext);
        }
    }
}
