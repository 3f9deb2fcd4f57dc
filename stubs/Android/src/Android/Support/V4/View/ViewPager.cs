// Stand-in for the Android support library (not served): Android.Support.V4.View.ViewPager, pages the user swipes through.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Support.V4.View
{
    public class ViewPager : Android.Views.ViewGroup
    {
        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            global::Android.Widget.OverlayLayout.Measure(this, widthMeasureSpec, heightMeasureSpec, SetMeasuredDimension);

        protected override void OnLayout(bool changed, int l, int t, int r, int b) => global::Android.Widget.OverlayLayout.Layout(this);
    }
}
