// Stand-in for Mono.Android (not served): Android.Widget.ListView, a vertical list.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Graphics.Drawables;

namespace Android.Widget
{
    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// DividerHeight stays as it is here, unlike Android, where setting a divider takes the
        /// drawable's height.
        /// </summary>
        public Drawable Divider { get; set; }

        public int DividerHeight { get; set; }

        public Drawable OverscrollFooter { get; set; }
    }
}
