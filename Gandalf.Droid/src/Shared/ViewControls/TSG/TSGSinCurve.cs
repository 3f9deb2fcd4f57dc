/*
 * Fills the area below one period of a sine wave with half-transparent black. `Amplitude` sets the
 * wave height and `OffsetY` sets the baseline as a fraction of the view height. The first
 * `Amplitude` assignment applies its values at once, and later changes animate for one second
 * through the exported Java getters and setters. Setting `Amplitude` also moves the baseline: 0.7
 * of the height for a positive amplitude and the bottom edge otherwise.
 */
using System;
using Android.Views;
using Android.Content;
using Android.Util;
using Android.Graphics;
using Android.Animation;
using Android.Runtime;

namespace Gandalf.Droid.Shared.ViewControls.TSG
{
    public class TSGSinCurve : View
    {
        private Paint fillPaint;
        private Path path = new Path();
        private float amplitude = 0.8f;
        private float offsety = 0.7f;
        /// <summary>
        /// Stays true until the first `Amplitude` assignment, and it also decides whether `OffsetY`
        /// animates.
        /// </summary>
        private bool initialAmplitude = true;

        public TSGSinCurve(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        public TSGSinCurve(Context context) :
            base(context)
        {
            Initialize();
        }

        public TSGSinCurve(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize();
        }

        public TSGSinCurve(Context context, IAttributeSet attrs, int defStyleAttr) :
            base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public TSGSinCurve(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) :
            base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        private void Initialize()
        {
            fillPaint = new Paint();
            fillPaint.Color = Color.Black;
            // An alpha of 128 makes the black fill about half transparent.
            fillPaint.Alpha = 128;
            fillPaint.SetStyle(Paint.Style.Fill);
        }

        public float Amplitude
        {
            get => amplitude;

            set
            {
                // Values within `float.Epsilon` of the current one count as unchanged.
                if (Math.Abs(amplitude - value) > float.Epsilon)
                {
                    if (value > 0)
                    {
                        // `OffsetY` is set while `initialAmplitude` is still true on the first
                        // call, so the baseline jumps too rather than animating.
                        OffsetY = 0.7f;
                    }
                    else
                    {
                        OffsetY = 1;
                    }

                    if (initialAmplitude)
                    {
                        amplitude = value;

                        PostInvalidate();
                    }
                    else
                    {
                        // The animator property "amplitude" resolves to the exported
                        // `getAmplitude` and `setAmplitude` below.
                        ObjectAnimator.OfFloat(this, "amplitude", value).SetDuration(1000).Start();
                    }
                }

                // Cleared even when the value was unchanged, so every later change animates.
                initialAmplitude = false;
            }
        }

        [Java.Interop.Export]
        public float getAmplitude()
        {
            return amplitude;
        }

        [Java.Interop.Export]
        public void setAmplitude(float amplitude)
        {
            // Called on each animation frame; it skips the change check and only stores the value
            // and redraws.
            this.amplitude = amplitude;
            PostInvalidate();
        }

        public float OffsetY
        {
            get => offsety;

            set
            {
                if (Math.Abs(offsety - value) > float.Epsilon)
                {
                    // The `OffsetY` setter never clears `initialAmplitude`, so before the first
                    // `Amplitude` it applies values at once.
                    if (initialAmplitude)
                    {
                        offsety = value;

                        PostInvalidate();
                    }
                    else
                    {
                        ObjectAnimator.OfFloat(this, "offsetY", value).SetDuration(1000).Start();
                    }
                }
            }
        }

        [Java.Interop.Export]
        public float getOffsetY()
        {
            return offsety;
        }

        [Java.Interop.Export]
        public void setOffsetY(float y)
        {
            offsety = y;
            PostInvalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            var w = Width;
            var h = Height;

            // Each point is y = originY + A × (originY − h) × sin(−2πx/w). For example, h 100,
            // offset 0.7 and A 0.8 give y 94 at w/4 and 46 at 3w/4. With offset 1 the curve lies
            // flat on the bottom, so nothing is filled.
            float originY = h * OffsetY;
            float step = 4f;
            // The shared path is cleared each frame before the curve is sampled every 4 px.
            path.Reset();
            path.MoveTo(0, originY);
            for (float i = 0; i < w; i += step)
            {
                path.LineTo(i, originY + Amplitude * (originY - h) * (float)Math.Sin(-2 * Math.PI * i / w));
            }

            // Closing along the bottom edge makes the fill cover everything under the curve.
            path.LineTo(w, h);
            path.LineTo(0, h);
            path.Close();
            canvas.DrawPath(path, fillPaint);
        }
    }
}
