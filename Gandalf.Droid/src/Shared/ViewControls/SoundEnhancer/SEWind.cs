/*
 * Animates a set of wavy wind lines from a WindModel. Initialize fixes the stroke paint and the
 * step sizes from the screen density. Layout derives the drawing area and sizes the points buffer.
 * DrawAnimation rebuilds every line each frame from the current Time.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Util;

using Gandalf.Droid.Extensions;
using Gandalf.Views.SoundEnhancer;



namespace Gandalf.Droid.Shared.ViewControls.SoundEnhancer
{
    public class SEWind : SEAnimation<WindModel>
    {
        private Paint strokePaint;
        private float[] points;
        private float inc_x;
        private float inc_y;
        private float canvasWidth;
        private float canvasHeight;
        private float width;
        private float height;
        private float dpi;

        public SEWind(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        public SEWind(Context context) : base(context)
        {
            Initialize();
        }

        public SEWind(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SEWind(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public SEWind(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        private void Initialize()
        {
            dpi = Resources.DisplayMetrics.Density;

            strokePaint = new Paint();
            strokePaint.Color = SharedThemeManager.DarkTheme.Brand.ToDroidColor();
            strokePaint.SetStyle(Paint.Style.Stroke);
            strokePaint.AntiAlias = false;
            // Model is read here during construction, so the base class must already provide it by
            // then.
            strokePaint.StrokeWidth = Model.StrokeWidth * 1.5f * dpi;

            inc_x = 15 * dpi; // horizontal curve steps
            inc_y = 3.75f * dpi; // vertical steps between wind lines
        }

        public override void Layout(int l, int t, int r, int b)
        {
            base.Layout(l, t, r, b);

            canvasWidth = this.Width;
            // Height is also taken from Width, so the drawing area is a square the size of the
            // view's width.
            canvasHeight = this.Width;
            width = canvasWidth * Model.Scale;
            height = canvasHeight * Model.Scale;
            // Four floats per horizontal step is enough, since each line draws one segment fewer
            // than it has points. Width 300 and inc_x 30 give 10 steps and 40 floats, and the 9
            // segments use 36 of them.
            points = new float[4 * (int)Math.Ceiling(width / inc_x)];
        }

        internal override string ModelJsonResourceName => "Resources.wind.json";

        internal override void DrawAnimation(Canvas canvas)
        {
            // Phase within one animation cycle, from 0 up to just below 1.
            var time = (Time % (int)Model.Time) / Model.Time;

            canvas.Save();
            // Align to the center of the layout
            canvas.Translate((canvasWidth - width) / 2, (canvasHeight - height) / 2);
            // Center around the middle of the drawing
            canvas.Translate(width / 2, height / 2);
            // Rotate and translate the custom amount
            canvas.Rotate((float) Model.Rotation);
            canvas.Translate(-width / 2, -height / 2);
            canvas.Translate(width * Model.TranslateX, height  * Model.TranslateY);

            // Value 0 gives an amplitude of 140 and Value 1 gives 10, so a higher Value flattens
            // the waves.
            float amplitude = 140 - 130 * Model.Value;
            float x;
            float sx = 0;
            float sy = 0;

            // Each pass draws one line; x advances by inc_y until it reaches height.
            for (x = 0; x < height; x += inc_y)
            {
                var y_t = x / height;

                // Translations add up across passes and only Restore undoes them, so each line
                // sits 11 * dpi pixels below the previous one.
                canvas.Translate(0, 11 * dpi);

                int index = 0;

                for (float x_t = 0; x_t < width; x_t += inc_x)
                {
                    var x_p = x_t / width;
                    // y_t scales the wave, so the first line is flat and lines further down swing
                    // more.
                    float y = (float)(y_t * amplitude * Math.Sin(y_t * Model.WaveVertical * Math.PI + (1 - x_p) * Model.WaveHorizontal * Math.PI));
                    // A second sine, driven by time and the line's position, moves the wave up and
                    // down over the cycle.
                    y = (float)(y * Math.Sin(time * Model.WaveTranslateCount * Math.PI + y_t * Model.TranslationEffect * Math.PI)) * dpi;

                    // The first point only seeds sx and sy; each later point closes a segment from
                    // the previous one.
                    if (x_t > 0)
                    {
                        points[index++] = sx;
                        points[index++] = sy;
                        points[index++] = x_t;
                        points[index++] = y;
                    }

                    sx = x_t;
                    sy = y;
                }

                // index counts floats rather than points, which is what DrawLines takes as its
                // count.
                canvas.DrawLines(points, 0, index, strokePaint);
            }
            canvas.Restore();
        }
    }
}
