// Stand-in for Mono.Android (not served): Android.Widget.Switch, an on/off switch.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Widget
{
    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }

        public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Switch(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public Switch(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected Switch(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Drawables start as plain ColorDrawables and setting only stores them; Android themes
        /// them and redraws on set.
        /// </summary>
        public Drawable ThumbDrawable { get; set; } = new ColorDrawable();

        public Drawable TrackDrawable { get; set; } = new ColorDrawable();

        public ColorStateList TrackTintList { get; set; }

        public ColorStateList ThumbTintList { get; set; }
    }
}
