/*
 * Square image view used as one circle of the slider thumb: it measures itself to the larger of
 * the two offered sizes and tints its background with one of two colours for the enabled and
 * disabled states.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Android.Util;
using Android.Views;
using Android.Graphics.Drawables;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Shared.HorizontalSlider
{
    public class VolumeThumb : ImageView
    {

        public Color EnabledColor { get; set; }
        public Color DisabledColor { get; set; }

        public VolumeThumb(Context context) : base(context)
        {
            Initialize(context, null, Resource.Attribute.horizontalSliderStyle);
        }
        public VolumeThumb(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs, Resource.Attribute.horizontalSliderStyle);
        }

        public VolumeThumb(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context, attrs, defStyle);
        }

        void Initialize(Context context, IAttributeSet attrs, int defStyle)
        {
            // Every instance starts with this id; VolumeThumbAnim gives each of its three circles
            // its own id afterwards.
            Id = Resource.Id.vol_thumb_inner;
            Visibility = ViewStates.Visible;
            SetScaleType(ImageView.ScaleType.Center);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            int desiredWidth = MeasureSpec.GetSize(widthMeasureSpec);
            int desiredHeight = MeasureSpec.GetSize(heightMeasureSpec);
            // Taking the larger side keeps the view square even when the offered sizes differ, so
            // 40 by 60 measures 60 by 60.
            int side = Math.Max(desiredHeight, desiredWidth);
            SetMeasuredDimension(side, side);
        }

        public void SetEnabled(bool enabled)
        {
            var color = enabled ? EnabledColor : DisabledColor;
            // The colour properties are read at call time, so they must be set before this is
            // called; until then no tint is applied.
            this.TintBackgroundDrawable(color);
        }

    }
}
