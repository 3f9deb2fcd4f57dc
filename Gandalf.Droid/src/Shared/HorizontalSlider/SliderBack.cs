/*
 * Draws the track behind a horizontal slider: a full-width background line, a filled part from the
 * left edge up to the current value in pixels, and either evenly spaced step dots with a tick on
 * the default step or a single tick at a default fraction of the width. Setters change paints or
 * positions and call Invalidate, while SetValue animates the filled part with one reused
 * ValueAnimator whose updates write the value and redraw. Enabled and muted states both dim the
 * background paint and switch the filled paint between the track colours.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Gandalf.Droid.Shared.HorizontalSlider
{
    public class SliderBack : View
    {
        const float DOT_WIDTH_DEFAULT = 8;
        const float SLIDER_WIDTH_DEFAULT = 6;
        const float SLIDER_DEFAULT_WIDTH_DEFAULT = 4;

        private ValueAnimator animation;

        private readonly Paint pLine = new Paint();
        private readonly Paint pLineDef = new Paint();
        private readonly Paint pLineSel = new Paint();
        private readonly Paint pLineSelDef = new Paint();

        /// <summary>
        /// Width in pixels that OnDraw spreads the track across; OnMeasure sets it from the width
        /// spec.
        /// </summary>
        private int canvasWidth;
        private int steps, defaultStep;
        private int stepDotWidth;
        float DOT_WIDTH = DOT_WIDTH_DEFAULT;
        float SLIDER_WIDTH = SLIDER_WIDTH_DEFAULT;
        float SLIDER_DEFAULT_WIDTH = SLIDER_DEFAULT_WIDTH_DEFAULT;
        private readonly Path p = new Path();
        /// <summary>
        /// End of the filled part as an x coordinate in pixels, not a fraction; Initialize starts
        /// it at 200.
        /// </summary>
        private float value;
        private float oldValue;
        private float defaultValue;
        private Color colorValue;
        private Color colorBackground;
        private bool hasSteps;
        private bool isDisabled;
        private bool isMuted;

        public Color SliderBackgroundColor { get; set; }
        public Color DisabledBackgroundColor { get; set; }
        public Color TrackColor { get; set; }
        public Color DisabledTrackColor { get; set; }

        private bool Animating;
        int sizeConst = 0;
        float sliderWidth = 0;

        public float SliderWidth
        {
            get { return sliderWidth; }
            set { sliderWidth = value; }
        }

        public SliderBack(Context context) : base(context)
        {
            Initialize(context, null, Resource.Attribute.horizontalSliderStyle);
        }
        public SliderBack(Context context, int defStyle) : base(context)
        {
            Initialize(context, null, defStyle);
        }
        public SliderBack(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs, Resource.Attribute.horizontalSliderStyle);
        }

        public SliderBack(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context, attrs, defStyle);
        }

        void Initialize(Context context, IAttributeSet attrs, int defStyle)
        {
            // Pixels in one dp, truncated to a whole number, so at density 2.75 every size below
            // uses 2 px per dp.
            sizeConst = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 1, base.Context.Resources.DisplayMetrics);
            SliderWidth = 4 * sizeConst;
            DOT_WIDTH = 3 * sizeConst;
            SLIDER_WIDTH = 2 * sizeConst;
            SLIDER_DEFAULT_WIDTH = 2 * sizeConst;
            TypedArray a = context.Theme.ObtainStyledAttributes
                (attrs, Resource.Styleable.HorizontalSlider, 0, defStyle);

            var orientation = a.GetBoolean(Resource.Styleable.HorizontalSlider_androidOrientation, false);
            var textColor = a.GetInteger(Resource.Styleable.HorizontalSlider_textColor, 0);
            hasSteps = a.GetBoolean(Resource.Styleable.HorizontalSlider_hasSteps, false);
            hasSteps = a.GetBoolean(Resource.Styleable.HorizontalSlider_hasSteps, false);
            a.Recycle();
            // The measured height is three times this, 12 dp with the 4 dp slider width, which
            // puts the drawing centre at 6 dp.
            stepDotWidth = (int)SliderWidth;

            pLine.SetStyle(Paint.Style.Fill);
            pLine.AntiAlias = true;
            pLine.StrokeWidth = SLIDER_WIDTH;

            pLineSel.SetStyle(Paint.Style.Fill);
            pLineSel.AntiAlias = true;
            pLineSel.StrokeWidth = SLIDER_WIDTH;
            pLineSel.Color = colorValue;

            pLineDef.SetStyle(Paint.Style.Fill);
            pLineDef.AntiAlias = true;
            pLineDef.StrokeWidth = SLIDER_WIDTH;
            pLineDef.Color = colorBackground;

            pLineSelDef.SetStyle(Paint.Style.Fill);
            pLineSelDef.AntiAlias = true;
            pLineSelDef.StrokeWidth = SLIDER_WIDTH;
            pLineSelDef.Color = colorValue;
            value = 200;
        }

        public void setEnabled(bool Enabled)
        {
            isDisabled = !Enabled;
            pLineSel.Color = isDisabled ? DisabledTrackColor : TrackColor;
            if (isDisabled)
            {
                Color disableColor = SliderBackgroundColor;
                // Color is a value type, so setting A on this copy leaves SliderBackgroundColor
                // unchanged; 86 of 255 keeps about a third of its opacity.
                disableColor.A = 86;
                pLine.Color = disableColor;
            }
            else
            {
                Color enableColor = SliderBackgroundColor;
                enableColor.A = 255;
                pLine.Color = enableColor;
            }
            Invalidate();
        }
        public void setMuted(bool Muted)
        {
            // Writes the same paints as setEnabled, so whichever of the two runs last decides the
            // colours, except that OnDraw forces the disabled track colour while muted.
            isMuted = Muted;
            pLineSel.Color = isMuted ? DisabledTrackColor : TrackColor;
            if (Muted)
            {
                Color disableColor = SliderBackgroundColor;
                disableColor.A = 86;
                pLine.Color = disableColor;
            }
            else
            {
                Color enableColor = SliderBackgroundColor;
                enableColor.A = 255;
                pLine.Color = enableColor;
            }
            Invalidate();
        }
        public void setValue(float val)
        {
            value = val;
            Invalidate();
        }

        public void SetValue(float val, int duration)
        {
            oldValue = value;

            // Animates only when the current value is non-negative, the Animating flag is clear
            // and the target differs; otherwise the call does nothing and value stays where it
            // was.
            if (oldValue >= 0 && !Animating && Math.Abs(val - oldValue) >= Single.Epsilon)
            {
                if (animation == null)
                {
                    animation = ValueAnimator.OfFloat(oldValue, val);
                    // The duration is applied only when the animator is first built; later calls
                    // reuse it and keep that first duration.
                    animation.SetDuration(duration);
                    animation.Update += UpdateBackground;
                }
                else
                {
                    animation.SetFloatValues(oldValue, val);
                }

                animation.Start();
            }
        }
        public void setDefaultValue(float val)
        {
            defaultValue = val;
            Invalidate();
        }

        private void UpdateBackground(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
        {
            // Runs on each animation frame, so value moves in steps from the old position to the
            // target and each step is redrawn.
            value = (float)e.Animation.AnimatedValue;
            Invalidate();
        }

        public void setDefaultStep(int step)
        {
            defaultStep = step;
            Invalidate();
        }
        float _defaultValueFloat = 0;
        public float DefaultValueFloat
        {
            get { return _defaultValueFloat; }
            set
            {
                _defaultValueFloat = value;
                Invalidate();
            }
        }

        public void Setwidth(int val)
        {
            // Does not invalidate, and the next OnMeasure overwrites it with the measured width.
            canvasWidth = val;
        }
        public void setStepMarkers(int steps)
        {
            this.steps = steps;
            Invalidate();
        }
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // All drawing is centred on this y, the middle of the measured height.
            float y = SliderWidth * 1.5f;
            float x = 0;
            if (isMuted)
            {
                pLineSel.Color = DisabledTrackColor;
            }
            // The default-marker paints are copied from the current paints on every draw, so they
            // follow the enabled and muted colours.
            pLineDef.Color = pLine.Color;
            pLineSelDef.Color = pLineSel.Color;

            // The background line stops half a stroke short of each end with a circle capping the
            // right end; the filled line runs from the left to value with a circle capping its
            // left end.
            canvas.DrawLine(0 + SLIDER_WIDTH / 2, y, canvasWidth - SLIDER_WIDTH / 2, y, pLine);
            canvas.DrawCircle(canvasWidth - SLIDER_WIDTH / 2, y, SLIDER_WIDTH / 2, pLine);
            canvas.DrawLine(0 + SLIDER_WIDTH / 2, y,  (int)value, y, pLineSel);
            canvas.DrawCircle(0 + SLIDER_WIDTH / 2, y, SLIDER_WIDTH / 2, pLineSel);
            if (steps > 0)
            {
                for (int i = 0; i < steps; ++i)
                {
                    // The first and last dots are inset by their radius so they stay inside the
                    // canvas, the rest are evenly spaced: width 600 and 5 steps put inner dots at
                    // 150, 300 and 450. A single step takes this first branch, so steps - 1 is
                    // never used as a zero divisor.
                    if (i == 0)
                    {
                        x = DOT_WIDTH;
                    }
                    else if (i == steps - 1)
                    {
                        x = canvasWidth - DOT_WIDTH;
                    }
                    else
                    {
                        x = (float)canvasWidth * i / (steps - 1);
                    }
                    // A dot left of the fill end uses the selected paint; the tick on defaultStep
                    // spans SliderWidth above and below the centre.
                    canvas.DrawCircle(x, y, DOT_WIDTH,
                        (value > x) ? pLineSel : pLine);
                    if (i == defaultStep)
                    {
                        canvas.DrawLine(x, y - SliderWidth, x, y + SliderWidth,
                            (value > x) ? pLineSelDef : pLineDef);
                    }

                }
            }
            else
            {
                if (defaultValue > 0)
                {
                    // Here defaultValue is a fraction of the width, so 0.5 on a 600 px track puts
                    // the tick at 300; zero or below draws no tick.
                    x = canvasWidth * defaultValue;

                    canvas.DrawLine(x, y - SliderWidth, x, y + SliderWidth,
                        (value > x) ? pLineSel : pLine);
                }
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            // The width is taken from the spec whatever its mode, while the height is fixed by
            // stepDotWidth.
            int desiredWidth = MeasureSpec.GetSize(widthMeasureSpec);

            canvasWidth = desiredWidth;
            SetMeasuredDimension(canvasWidth, 3 * stepDotWidth);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Unhooks the frame handler from the animator when the view is disposed.
            if (disposing && animation != null)
            {
                animation.Update -= UpdateBackground;
            }
        }
    }
}
