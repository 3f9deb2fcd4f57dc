// Stand-in for Mono.Android (not served): Android.Widget.Button, a text the user presses.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public class Button : TextView
    {
        /// <summary>
        /// Passes no default style attribute, where Android's Button falls back to the theme's
        /// button style.
        /// </summary>
        public Button(Context context) : base(context)
        {
            Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Clickable = true;
        }

        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Clickable = true;
        }
    }
}
