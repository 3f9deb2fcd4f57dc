// Stand-in for the Android support library (not served): Android.Support.Percent.PercentRelativeLayout, a relative layout with sizes in percent.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Support.Percent
{
    public class PercentRelativeLayout : Android.Widget.RelativeLayout
    {
        public PercentRelativeLayout(Context context) : base(context)
        {
        }

        public PercentRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PercentRelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected PercentRelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
