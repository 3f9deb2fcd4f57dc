// Stand-in for Mono.Android (not served): Android.Webkit.WebView, a view that shows web pages.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Webkit
{
    public class WebView : Android.Widget.AbsoluteLayout
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
