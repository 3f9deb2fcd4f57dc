// Stand-in for the Android support library (not served): Android.Support.V7.Widget.CardView, a frame with rounded corners and a shadow.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Support.V7.Widget
{
    public class CardView : Android.Widget.FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }

        public CardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CardView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected CardView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// These settings are only stored in this stub, while Android's card rounds, pads and
        /// colours itself by them.
        /// </summary>
        public float Radius { get; set; }

        public bool PreventCornerOverlap { get; set; } = true;

        public bool UseCompatPadding { get; set; }

        public ColorStateList CardBackgroundColor { get; private set; }

        public void SetCardBackgroundColor(int color) => CardBackgroundColor = ColorStateList.ValueOf(new Color(color));
    }
}
