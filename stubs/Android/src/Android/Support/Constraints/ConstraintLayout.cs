// Stand-in for the Android support library (not served): Android.Support.Constraints.ConstraintLayout, children placed by constraints.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Support.Constraints
{
    public class ConstraintLayout : Android.Views.ViewGroup
    {
        public ConstraintLayout(Context context) : base(context)
        {
        }

        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ConstraintLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ConstraintLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            global::Android.Widget.OverlayLayout.Measure(this, widthMeasureSpec, heightMeasureSpec, SetMeasuredDimension);

        protected override void OnLayout(bool changed, int l, int t, int r, int b) => global::Android.Widget.OverlayLayout.Layout(this);
    }
}
