/*
 * Builds the slider thumb from three VolumeThumb circles of the same size, centred on top of each
 * other, and animates them on selection so they spread into rings. Selecting grows all three to
 * the inner zoom at once, then after 100 ms pushes the middle and outer circles further out;
 * deselecting shrinks all three back to normal size after 100 ms. The view measures itself large
 * enough for the outer circle at full zoom, and only the inner circle reacts to the enabled and
 * muted states.
 */
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Util;
using System;
using Android.OS;
using Android.Graphics.Drawables;

namespace Gandalf.Droid.Shared.HorizontalSlider
{
    public class VolumeThumbAnim : ViewGroup
    {
        VolumeThumb innerCircle;
        VolumeThumb middleCircle;
        VolumeThumb outerCircle;
        float thumbWidth;
        /// <summary>
        /// Scale factors for each circle while selected; zoomFactorOuter also sets the measured
        /// size of this view.
        /// </summary>
        float zoomFactorInner = 1.6f;
        float zoomFactorMiddle = 2.2f;
        float zoomFactorOuter = 2.7f;
        int viewsize = 0;
        bool mMuted = false;

        public VolumeThumbAnim(Context context) : base(context)
        {
            Initialize(context, null, Resource.Attribute.horizontalSliderStyle);
        }
        public VolumeThumbAnim(Context context, int defStyle) : base(context)
        {
            Initialize(context, null, defStyle);
        }
        public VolumeThumbAnim(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs, Resource.Attribute.horizontalSliderStyle);
        }

        public VolumeThumbAnim(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context, attrs, defStyle);
        }

        public ThumbPosition position { get; set; }

        public int value { get; set; }

        void Initialize(Context context, IAttributeSet attrs, int defStyle)
        {
            position = new ThumbPosition(0, 0);
            // Children draw in the order they are added, so the outer circle is drawn over the
            // other two.
            AddView(innerCircle = new VolumeThumb(context, attrs, defStyle));
            AddView(middleCircle = new VolumeThumb(context, attrs, defStyle));
            AddView(outerCircle = new VolumeThumb(context, attrs, defStyle));

            innerCircle.Id = Resource.Id.vol_thumb_inner;
            middleCircle.Id = Resource.Id.vol_thumb_middle;
            outerCircle.Id = Resource.Id.vol_thumb_outer;

            innerCircle.Visibility = ViewStates.Visible;
            middleCircle.Visibility = ViewStates.Visible;
            outerCircle.Visibility = ViewStates.Visible;
            TypedArray a = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.HorizontalSlider, 0, defStyle);
            innerCircle.Background = a.GetDrawable(Resource.Styleable.HorizontalSlider_innerThumbImage);
            middleCircle.Background = a.GetDrawable(Resource.Styleable.HorizontalSlider_middleThumbImage);
            outerCircle.Background = a.GetDrawable(Resource.Styleable.HorizontalSlider_outerThumbImage);
            // Falls back to -1 when the style does not set a thumb width.
            thumbWidth = a.GetDimension(Resource.Styleable.HorizontalSlider_thumbWidth, -1);
            a.Recycle();

        }

        protected override void OnLayout(bool force, int left, int top, int right, int bottom)
        {
            var width = right - left;
            var height = bottom - top;
            // Each circle is centred in a thumbWidth square; the cast happens before the halving,
            // so width 81 and thumbWidth 30 give left 25 and right 55 by integer division.
            innerCircle.Layout(
                (int)(width - thumbWidth) / 2, (int)(height - thumbWidth) / 2,
                (int)(width + thumbWidth) / 2, (int)(height + thumbWidth) / 2);
            middleCircle.Layout(
               (int)(width - thumbWidth) / 2, (int)(height - thumbWidth) / 2,
               (int)(width + thumbWidth) / 2, (int)(height + thumbWidth) / 2);
            outerCircle.Layout(
              (int)(width - thumbWidth) / 2, (int)(height - thumbWidth) / 2,
              (int)(width + thumbWidth) / 2, (int)(height + thumbWidth) / 2);
        }

        public void SetEnabled(bool Enabled)
        {
            // Only the inner circle is tinted; the middle and outer circles keep their own
            // backgrounds.
            innerCircle.SetEnabled(Enabled);
        }

        public void SetMuted(bool Muted)
        {
            mMuted = Muted;
            // Muting tints the inner circle with the disabled colour, and unmuting restores the
            // enabled colour even after SetEnabled(false).
            innerCircle.SetEnabled(!mMuted);
        }

        public VolumeThumb InnerCircle
        {
            get { return innerCircle; }
        }

        public void SetSelected(bool selected)
        {

            innerCircle.ClearAnimation();
            middleCircle.ClearAnimation();
            outerCircle.ClearAnimation();
            if (selected)
            {
                // After 100 ms, while the first growth is still running, the middle and outer
                // circles are sent on to 2.2 and 2.7 over 150 ms, which spreads them out from the
                // inner one.
                var handler = new Handler();
                handler.PostDelayed(() =>
                {
                    middleCircle.Animate().ScaleX(zoomFactorMiddle).ScaleY(zoomFactorMiddle).SetDuration(150).SetInterpolator(new AccelerateInterpolator());
                    outerCircle.Animate().ScaleX(zoomFactorOuter).ScaleY(zoomFactorOuter).SetDuration(150).SetInterpolator(new AccelerateInterpolator());
                }, 100);

                innerCircle.Animate().ScaleX(zoomFactorInner).ScaleY(zoomFactorInner).SetDuration(250).SetInterpolator(new AccelerateInterpolator());
                middleCircle.Animate().ScaleX(zoomFactorInner).ScaleY(zoomFactorInner).SetDuration(250).SetInterpolator(new AccelerateInterpolator());
                outerCircle.Animate().ScaleX(zoomFactorInner).ScaleY(zoomFactorInner).SetDuration(250).SetInterpolator(new AccelerateInterpolator());
            }
            else
            {
                var handler = new Handler();
                handler.PostDelayed(() =>
                {
                    // Deselecting waits 100 ms, then returns all three to scale 1 over 200 ms with
                    // an overshoot.
                    innerCircle.Animate().ScaleX(1f).ScaleY(1f).SetDuration(200).SetInterpolator(new OvershootInterpolator());
                    middleCircle.Animate().ScaleX(1f).ScaleY(1f).SetDuration(200).SetInterpolator(new OvershootInterpolator());
                    outerCircle.Animate().ScaleX(1f).ScaleY(1f).SetDuration(200).SetInterpolator(new OvershootInterpolator());
                }, 100);
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            // Size is the thumb width times the outer zoom, so a 30 px thumb gives an 81 px square
            // that holds the outer circle at full scale; the offered specs do not change it.
            viewsize = (int)(thumbWidth * zoomFactorOuter);
            // Only the inner circle is measured here; OnLayout places all three at thumbWidth
            // regardless.
            innerCircle.Measure(
                MeasureSpec.MakeMeasureSpec(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpecMode.AtMost),
                MeasureSpec.MakeMeasureSpec(MeasureSpec.GetSize(heightMeasureSpec), MeasureSpecMode.AtMost));
            SetMeasuredDimension(viewsize, viewsize);
        }
    }
}
