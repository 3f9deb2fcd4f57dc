/*
 * Draws the background of a gain slider: a vertical track line at each value position, a dashed
 * centre line, a smooth curve through the values filled beneath with a vertical gradient, and that
 * curve stroked on top. The public properties store layout and state and call InvalidateSelf, and
 * Draw builds the gradient paint, dashed bitmap and stroke colour lazily. Setting paint to null
 * marks those cached objects stale, so changes to Enabled, the paddings or the bounds rebuild them
 * on the next Draw. Nothing is drawn until Values holds at least one element.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Animation;
using Android.Views;
using Rect = Android.Graphics.Rect;
using Android.Graphics.Drawables.Shapes;
using Android.Content.Res;
using Android.Util;
using Android.Runtime;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Shared.ViewControls.GainControl
{
    public class GainBackground : Drawable
    {
		public GainBackground(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public GainBackground(float density) : base()
        {
            Initialize(density);
        }

        /// <summary>
        /// Stroke widths are given in dp and scaled by the density passed to the constructor, so 1
        /// and 2 become 3 and 6 pixels at density 3.
        /// </summary>
        void Initialize(float density)
        {
            centerLine.StrokeWidth = 1 * density;
            centerLine.SetStyle(Paint.Style.Stroke);
            centerLine.Color = SharedThemeManager.DarkTheme.SliderTrack.ToDroidColor();

            trackLine.StrokeWidth = 2 * density;
            trackLine.SetStyle(Paint.Style.Stroke);
            trackLine.StrokeCap = Paint.Cap.Round;
            trackLine.Color = SharedThemeManager.DarkTheme.SliderTrack.ToDroidColor();

            stroke.StrokeWidth = 2 * density;
            stroke.SetStyle(Paint.Style.Stroke);
            stroke.AntiAlias = true;
        }

        /// <summary>
        /// Rebuilt only from Draw when paint is null, because the gradient depends on the bounds
        /// height, the vertical paddings and Enabled. The gradient runs from the brand colour, or
        /// the track colour when disabled, at paddingTop to transparent at height minus
        /// paddingBottom, and clamps outside that span. The dashed bitmap spans the full bounds
        /// width with a height of the centre line width rounded, and the loop starts at minus half
        /// the width remainder so the 10-pixel dash pattern is centred; with width 305 it starts at
        /// -2.
        /// </summary>
        void CreateGradientPaintAndGraphics()
        {
            paint = new Paint();

            var h = Bounds.Height();
            var t = Bounds.Top;

            var gradient = new LinearGradient(
                0,
                paddingTop,
                0,
                h - paddingBottom,
                enabled ? SharedThemeManager.DarkTheme.Brand.ToDroidColor() : SharedThemeManager.DarkTheme.SliderTrack.ToDroidColor(),
                Color.Transparent,
                Shader.TileMode.Clamp
            );

            paint.SetStyle(Paint.Style.Fill);
            paint.SetShader(gradient);

            dashedLine = Bitmap.CreateBitmap(Bounds.Width(), (int)(0.5f + centerLine.StrokeWidth), Bitmap.Config.Argb8888);

            Canvas canvas = new Canvas(dashedLine);

            for (int i = -(Bounds.Width() % 10) / 2; i < Bounds.Width(); i += 10)
            {
                canvas.DrawLine(i, Bounds.CenterY(), i + 2, 0, centerLine);
            }

            stroke.Color = enabled ? SharedThemeManager.DarkTheme.ElementContrast.ToDroidColor() : SharedThemeManager.DarkTheme.SliderTrack.ToDroidColor();
        }

        /// <summary>
        /// Doubles as the stale flag: null means the gradient, dashed bitmap and stroke colour must
        /// be rebuilt before drawing.
        /// </summary>
        private Paint paint;
        Paint stroke = new Paint();
        Paint centerLine = new Paint();
        Paint trackLine = new Paint();
        float padding;
        float paddingTop;
        float paddingBottom;
        Bitmap dashedLine;
        /// <summary>
        /// Each entry is placed at y = paddingTop + v × content height, because 1 − C(v) equals v,
        /// so 0 lands on the top padding edge and 1 on the bottom one.
        /// </summary>
        float[] values;

        bool enabled = true;

        Path clipPath = new Path();
        Path strokePath = new Path();

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                if (value != enabled)
                {
                    enabled = value;
                    paint = null;
                    InvalidateSelf();
                }
            }
        }

        public float Padding
        {
            get
            {
                return padding;
            }
            set
            {
                // The epsilon check skips the rebuild and redraw when the same value is set again.
                if (Math.Abs(padding - value) > float.Epsilon)
                {
                    paint = null;
                    padding = value;
                    InvalidateSelf();
                }
            }
        }

        public float PaddingTop
        {
            get
            {
                return paddingTop;
            }
            set
            {
                if (Math.Abs(paddingTop - value) > float.Epsilon)
                {
                    paint = null;
                    paddingTop = value;
                    InvalidateSelf();
                }
            }
        }

        public float PaddingBottom
        {
            get
            {
                return paddingBottom;
            }
            set
            {
                if (Math.Abs(paddingBottom - value) > float.Epsilon)
                {
                    paint = null;
                    paddingBottom = value;
                    InvalidateSelf();
                }
            }
        }

        /// <summary>
        /// Replacing the values only redraws; paint is kept because the cached objects do not
        /// depend on the values.
        /// </summary>
        public float[] Values
        {
            get
            {
                return values;
            }
            set
            {
                values = value;
                InvalidateSelf();
            }
        }

        public override void Draw(Canvas canvas)
        {
            if (values != null && values.Length > 0)
            {
                if (paint == null)
                {
                    CreateGradientPaintAndGraphics();
                }

                canvas.Save();
                clipPath.Rewind();
                strokePath.Rewind();

                // Content height excludes both vertical paddings; the horizontal padding is turned
                // into a fraction px of the width.
                var vhx = Bounds.Height() - paddingTop - paddingBottom;
                var vwx = Bounds.Width();

                var px = padding / vwx;
                // With width 300, padding 30 and 4 values, px is 0.1 and dx is 0.8 / 3, so points
                // fall at x = 30, 110, 190 and 270, and cxx is 40.
                var dx = (1f - 2 * px) / (values.Length - 1);

                var cxx = (vwx * dx) * 0.5f;

                for (var vi = 0; vi < values.Length; ++vi)
                {
                    var z = (px + vi * dx) * vwx;

                    canvas.DrawLine(z, paddingTop, z, Bounds.Height() - paddingBottom, trackLine);

                    if (vi == 0)
                    {
                        clipPath.MoveTo(-vwx * px, paddingTop + (1f - C(values[vi])) * vhx);
                        clipPath.LineTo(z, paddingTop + (1f - C(values[vi])) * vhx);
                    }
                    else
                    {
                        // Each segment is a cubic whose control points sit cxx after the previous
                        // x at the previous height and cxx before the current x at the current
                        // height, giving horizontal tangents at every point; in the example,
                        // 30→110 uses control x 70 and 70.
                        clipPath.CubicTo(z - dx * vwx + cxx, paddingTop + (1f - C(values[vi - 1])) * vhx, z - cxx, paddingTop + (1f - C(values[vi])) * vhx, z, paddingTop + (1f - C(values[vi])) * vhx);
                    }
                }

                // The curve is extended flat past the right edge and copied into strokePath here,
                // before the closing edges are added, so the stroke shows only the open curve
                // while clipPath becomes a closed area reaching down to the bottom padding edge.
                clipPath.LineTo(vwx * 1.1f, paddingTop + (1f - C(values[values.Length - 1])) * vhx);
                strokePath.AddPath(clipPath);
                clipPath.LineTo(vwx * 1.1f, vhx + paddingTop);
                clipPath.LineTo(-vwx * 0.1f, vhx + paddingTop);
                clipPath.Close();

                // The dashed line is drawn before clipping so it is not limited to the area under
                // the curve, and it is vertically centred in the content height.
                canvas.DrawBitmap(dashedLine, 0, paddingTop + (vhx - dashedLine.Height) / 2f, null);

                canvas.ClipPath(clipPath);
                canvas.DrawRect(Bounds, paint);


                // Restoring removes the clip so the outline stroke is drawn over the whole canvas.
                canvas.Restore();
                canvas.DrawPath(strokePath, stroke);
            }
        }

        private float C(float v)
        {
            return 1f - v;
        }

        public override int Opacity => 1;

        public override void SetAlpha(int alpha)
        {

        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {

        }

        public override void SetBounds(int left, int top, int right, int bottom)
        {
            base.SetBounds(left, top, right, bottom);

            // New bounds change the gradient span and the dashed bitmap width, so the cached
            // objects are marked stale.
            paint = null;
        }

    }

}
