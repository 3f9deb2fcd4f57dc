// Stand-in for Mono.Android (not served): Android.Content.ContextWrapper, a context that hands on to another.
using System;
using Android.Runtime;

namespace Android.Content
{
    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext)
        {
            BaseContext = baseContext;
        }

        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected ContextWrapper()
        {
        }

        public Context BaseContext { get; private set; }

        protected virtual void AttachBaseContext(Context @base)
        {
            BaseContext = @base;
        }
    }
}
