// Stand-in for the Android support library (not served): Android.Support.Constraints.ConstraintLayout, children placed by constraints.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Support.Constraints
{
    [Register("android/support/constraint/ConstraintLayout")]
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

        /// <summary>
        /// The connections of the children's sides; the host places the children without them.
        /// </summary>
        internal System.Collections.Generic.Dictionary<(int ViewId, int Side), (int ViewId, int Side)> Connections { get; set; } =
            new System.Collections.Generic.Dictionary<(int, int), (int, int)>();

        /// <summary>
        /// Unlike the support library's ConstraintLayout, which measures its children by their
        /// constraints, this stub hands measuring to OverlayLayout.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            global::Android.Widget.OverlayLayout.Measure(this, widthMeasureSpec, heightMeasureSpec, SetMeasuredDimension);

        protected override void OnLayout(bool changed, int l, int t, int r, int b) => global::Android.Widget.OverlayLayout.Layout(this);
    }
}
