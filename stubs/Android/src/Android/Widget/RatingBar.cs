// Stand-in for Mono.Android (not served): Android.Widget.RatingBar, a rating in stars.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public class RatingBar : SeekBar
    {
        public RatingBar(Context context) : base(context)
        {
        }

        public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RatingBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected RatingBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
