/*
 * Draws a round play button: a 2 dp circular outline with a filled right-pointing triangle inside,
 * both in the brand colour. `Layout` rebuilds both paths whenever bounds are assigned, and
 * `OnDraw` strokes the circle and fills the triangle.
 */
using System;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Gandalf.Droid.Extensions;
using Android.Util;
using Android.Runtime;

namespace Gandalf.Droid.Shared.ViewControls.TSG
{
    public class TSGPlayButton : View
    {
        private Path circleShape;
        private Path arrowShape;
        private Paint circleStroke;
        private Paint arrow;
        private Paint pressedState;

        public TSGPlayButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        public TSGPlayButton(Context context) :
            base(context)
        {
            Initialize();
        }

        public TSGPlayButton(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize();
        }

        public TSGPlayButton(Context context, IAttributeSet attrs, int defStyleAttr) :
            base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public TSGPlayButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) :
            base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        private void Initialize()
        {
            circleStroke = new Paint();
            circleStroke.SetStyle(Paint.Style.Stroke);
            circleStroke.AntiAlias = true;
            circleStroke.Color = SharedThemeManager.DarkTheme.Brand.ToDroidColor();
            // Converts 2 dp to pixels.
            circleStroke.StrokeWidth = 2 * Context.Resources.DisplayMetrics.Density; /* 2dp */

            arrow = new Paint();
            arrow.SetStyle(Paint.Style.Fill);
            arrow.AntiAlias = true;
            arrow.Color = SharedThemeManager.DarkTheme.Brand.ToDroidColor();

            pressedState = new Paint();
            pressedState.SetStyle(Paint.Style.Fill);
            pressedState.AntiAlias = true;
            pressedState.Color = SharedThemeManager.DarkTheme.Brand.ToDroidColor();
        }

        public override void Layout(int l, int t, int r, int b)
        {
            base.Layout(l,t,r,b);

            circleShape = new Path();
            arrowShape = new Path();

            int measuredWidth  = r - l;
            int measuredHeight = b - t;

            // The oval starts one stroke width in from the left and top and ends two stroke widths
            // before the right and bottom. For example, 64 px with a 4 px stroke gives an oval
            // from 4 to 56.
            circleShape.AddOval(circleStroke.StrokeWidth, circleStroke.StrokeWidth, measuredWidth - 2 * circleStroke.StrokeWidth, measuredHeight - 2 * circleStroke.StrokeWidth, Android.Graphics.Path.Direction.Cw);

            // The triangle is 14/32 of the width and 18/32 of the height, using `Width` and
            // `Height` already set by `base.Layout`. For example, 64×64 gives width 28, height 36
            // and top 14.
            float arrowWidth = Width * 14f / 32f;
            float arrowHeight = Height * 18f / 32f;
            float arrowTop = (Height - arrowHeight) / 2;
            // The triangle is placed two-thirds of the spare width from the left. For example, (64
            // − 28) × 2/3 = 24, so its tip is at x 52.
            float arrowLeft = (Width - arrowWidth) * 2f/3f;

            // Left edge top, then the tip at mid-height on the right, then left edge bottom;
            // `Close` joins the edge.
            arrowShape.MoveTo(arrowLeft,                   arrowTop);
            arrowShape.LineTo(arrowLeft + arrowWidth,      arrowTop + arrowHeight/2);
            arrowShape.LineTo(arrowLeft,                   arrowTop + arrowHeight);
            arrowShape.Close();
        }

        protected override void OnDraw(Canvas canvas)
        {     
            base.OnDraw(canvas);

            // Draw a circle
            canvas.DrawPath(circleShape, circleStroke);

            // Draw the play arrow
            canvas.DrawPath(arrowShape, arrow);
        }
    }
}
