/*
 * Draws the speech-focus animation, a fan-shaped sector rising from the bottom centre of the view.
 * Layout builds a fixed background sector of Model.MaxAngle. Each frame then draws a
 * brand-coloured sector whose angle narrows as Model.Value rises, and clips to it. Inside that
 * clip, concentric rings drift inward over each cycle of Model.Time. In automatic mode, values
 * past a threshold switch to a 6-second pulse that is timed from when the threshold was crossed.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Gandalf.Droid.Extensions;
using Gandalf.Views.SoundEnhancer;

namespace Gandalf.Droid.Shared.ViewControls.SoundEnhancer
{
    public class SESpeech : SEAnimation<SpeechModel>
    {
        /// <summary>
        /// Tracks whether Value is above the automatic threshold, so the pulse clock restarts only
        /// on each new crossing.
        /// </summary>
        private bool crossed = false;

        private Paint backgroundPaint;

        private Paint foregrondPaint;

        private Paint highlightStrokePaint;

        private Paint backgroundStrokePaint;

        private Path backgroundPath;

        private Path workingPath;

        /// <summary>
        /// Start time of the automatic pulse, reset on each upward crossing.
        /// </summary>
        private System.DateTime dt = DateTime.Now;

        public SESpeech(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            this.Initialize();
        }

        public SESpeech(Context context) : base(context)
        {
            this.Initialize();
        }

        public SESpeech(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Initialize();
        }

        public SESpeech(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            this.Initialize();
        }

        public SESpeech(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            this.Initialize();
        }

        /// <summary>
        /// Reads Model, so the model must already be available when a constructor calls this. The
        /// highlight ring is half as wide as the dark background ring.
        /// </summary>
        public void Initialize()
        {
            this.backgroundPaint = new Paint();
            this.backgroundPaint.Color = Android.Graphics.Color.Black;
            this.backgroundPaint.AntiAlias = false;
            this.backgroundPaint.SetStyle(Paint.Style.Fill);
            this.backgroundPaint.Alpha = (int)(255f * this.Model.BackgroundAlpha);

            this.foregrondPaint = new Paint();
            this.foregrondPaint.Color = SharedThemeManager.DarkTheme.Brand.ToDroidColor();
            this.foregrondPaint.AntiAlias = false;
            this.foregrondPaint.SetStyle(Paint.Style.Fill);

            this.workingPath = new Path();
            this.backgroundPath = new Path();

            this.highlightStrokePaint = new Paint();
            this.highlightStrokePaint.AntiAlias = true;
            this.highlightStrokePaint.StrokeWidth = 2f * this.Model.StrokeWidth;
            this.highlightStrokePaint.Alpha = (int)(this.Model.StrokeAlpha * 255f);
            this.highlightStrokePaint.SetStyle(Paint.Style.Stroke);
            this.highlightStrokePaint.Color = SharedThemeManager.DarkTheme.BrandAlternate.ToDroidColor();

            this.backgroundStrokePaint = new Paint();
            this.backgroundStrokePaint.AntiAlias = true;
            this.backgroundStrokePaint.StrokeWidth = 4f * this.Model.StrokeWidth;
            this.backgroundStrokePaint.SetStyle(Paint.Style.Stroke);
            this.backgroundStrokePaint.Color = Android.Graphics.Color.Argb(40, 0, 0, 0);
        }

        internal override string ModelJsonResourceName => "Resources.speech.json";

        /// <summary>
        /// Rebuilds the background sector whenever the size changes, since its centre and radii
        /// depend on Width and Height.
        /// </summary>
        public override void Layout(int l, int t, int r, int b)
        {
            base.Layout(l, t, r, b);

            var cx = this.Width / 2;
            var cy = this.Height;
            var maxAngle = this.Model.MaxAngle;

            var maxRadius = this.Height * 0.95f;
            var minRadius = this.Height * 0.1f;

            this.backgroundPath.Reset();
            this.backgroundPath.MoveTo(cx, cy);
            // Android measures arc angles in degrees clockwise from three o'clock, so −90 points
            // straight up. Starting at −MaxAngle/2 − 90 centres the sweep on the vertical; for
            // example, 120 runs from −150 to −30.
            this.backgroundPath.ArcTo(cx - maxRadius, cy - maxRadius, cx + maxRadius, cy + maxRadius, (-maxAngle / 2f) - 90, maxAngle, false);
            // Returns along the inner radius in the opposite direction, which closes an annular
            // wedge between 10% and 95% of the height.
            this.backgroundPath.ArcTo(cx - minRadius, cy - minRadius, cx + minRadius, cy + minRadius, (-maxAngle / 2f) - 90 + maxAngle, -maxAngle, false);
        }

        internal override void DrawAnimation(Canvas canvas)
        {
            // Phase within the current Model.Time cycle, from 0 up to 1.
            var lifeTime = (float)((this.Time % (int)this.Model.Time) / this.Model.Time);

            canvas.Save();

            var density = this.Context.Resources.DisplayMetrics.Density;

            var cx = this.Width / 2;
            var cy = this.Height;
            var value = this.Model.Value;

            if (this.Model.HasAutomatic)
            {
                // In automatic mode, a Value of 0.825 maps to a full 1.
                value = value / 0.82500005f;

                if (this.Model.Value > 0.82500005f)
                {
                    // On the first frame above the threshold, the pulse clock starts.
                    if (!this.crossed)
                    {
                        this.crossed = true;
                        this.dt = System.DateTime.Now;
                    }

                    var val = ((float)(System.DateTime.Now.Subtract(this.dt).TotalMilliseconds));
                    // Maps elapsed time to −1..0 over each 6 s period, so the pulse starts at
                    // cos(−2π) = 1.
                    val = (val % 6000) / 6000 - 1;
                    // The absolute value keeps the result between 0 and 1.125, so the pulse can
                    // narrow the sector beyond MinAngle.
                    value = (float)System.Math.Abs(1.125 * (float)System.Math.Cos(2 * System.Math.PI * (val)));
                }
                else
                {
                    this.crossed = false;
                }
            }

            var maxRadius = this.Height * 0.95f;
            var minRadius = this.Height * 0.1f;

            // Background
            canvas.DrawPath(this.backgroundPath, this.backgroundPaint);

            // Highlight
            this.workingPath.Reset();

            var minA = this.Model.MinAngle;
            var maxA = this.Model.MaxAngle;

            // A Value of 0 gives MaxAngle and 1 gives MinAngle. For example, MinAngle 30, MaxAngle
            // 120 and Value 0.5 give 75 degrees.
            var a = minA + (1f - value) * (maxA - minA);
            this.workingPath.Reset();
            this.workingPath.MoveTo(cx, cy);
            this.workingPath.ArcTo(cx - maxRadius, cy - maxRadius, cx + maxRadius, cy + maxRadius, -a / 2f - 90, a, false);
            this.workingPath.ArcTo(cx - minRadius, cy - minRadius, cx + minRadius, cy + minRadius, -a / 2f - 90 + a, -a, false);
            canvas.DrawPath(this.workingPath, this.foregrondPaint);

            // Keeps the rings inside the highlighted sector. The Restore at the end undoes this
            // clip.
            canvas.ClipPath(this.workingPath);

            // Circles
            if (this.Model.StrokeAlpha > 0 && this.Model.Radius != 0)
            {
                // Spaces the rings 1/27 of the outer radius apart.
                var delta = maxRadius / 27;

                if (delta < 0)
                {
                    lifeTime = 1f - lifeTime;
                }

                // Moves the rings' centre to a fraction of the height, set by SoundCenter.
                cy = (int)((float)cy * this.Model.SoundCenter);

                for (var r = minRadius; r < maxRadius; r += delta)
                {
                    // Each ring starts one step out and moves inward by one step per cycle, so the
                    // pattern appears to drift toward the centre without a jump.
                    var rr = r + delta * (1f - lifeTime);

                    canvas.DrawOval(cx - rr, cy - rr, cx + rr, cy + rr, this.backgroundStrokePaint);

                    // Draws the brand-coloured ring just outside the dark one, offset by the dark
                    // ring's stroke width.
                    rr += this.backgroundStrokePaint.StrokeWidth;

                    canvas.DrawOval(cx - rr, cy - rr, cx + rr, cy + rr, this.highlightStrokePaint);
                }
            }

            canvas.Restore();
        }
    }
}
