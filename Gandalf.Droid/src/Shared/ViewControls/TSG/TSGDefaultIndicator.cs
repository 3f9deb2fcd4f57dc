/*
 * Draws a thin outlined circle with a filled dot at its centre, both in the slider track colour.
 * `Layout` rebuilds both paths from the assigned bounds, and `OnDraw` only paints them.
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
    public class TSGDefaultIndicator : View
    {
        private Path circleShape;
        private Path arrowShape;
        private Paint circleStroke;
        private Paint arrow;
        private Paint pressedState;

        public TSGDefaultIndicator(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        public TSGDefaultIndicator(Context context) :
            base(context)
        {
            Initialize();
        }

        public TSGDefaultIndicator(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize();
        }

        public TSGDefaultIndicator(Context context, IAttributeSet attrs, int defStyleAttr) :
            base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public TSGDefaultIndicator(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) :
            base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        private void Initialize()
        {
            circleStroke = new Paint();
            circleStroke.SetStyle(Paint.Style.Stroke);
            circleStroke.AntiAlias = true;
            circleStroke.Color = SharedThemeManager.DarkTheme.SliderTrack.ToDroidColor();
            // Converts 1 dp to pixels for the outline width.
            circleStroke.StrokeWidth = 1 * Context.Resources.DisplayMetrics.Density; /* 1dp */

            arrow = new Paint();
            arrow.SetStyle(Paint.Style.Fill);
            arrow.AntiAlias = true;
            arrow.Color = SharedThemeManager.DarkTheme.SliderTrack.ToDroidColor();
        }

        /// <summary>
        /// OnDraw uses the paths built here, so they must exist before the first draw and they
        /// follow every new size.
        /// </summary>
        public override void Layout(int l, int t, int r, int b)
        {
            base.Layout(l,t,r,b);

            int measuredWidth  = r - l;
            int measuredHeight = b - t;

            circleShape = new Path();
            arrowShape = new Path();

            // Integer division happens before the float conversion. For example, width 100 gives
            // circle 16 and dot 10, while width 120 gives 20 and 12.
            float circleSize = measuredWidth / 6;
            float arrowSize = measuredWidth / 10;
            // Both ovals are centred: each edge is half the size away from the middle, (width ±
            // size)/2.
            circleShape.AddOval((measuredWidth - circleSize) / 2f, (measuredHeight - circleSize) / 2f, (measuredWidth + circleSize) / 2f, (measuredHeight + circleSize) / 2f, Android.Graphics.Path.Direction.Cw);
            arrowShape.AddOval((measuredWidth - arrowSize)/2f, (measuredHeight - arrowSize) / 2f, (measuredWidth + arrowSize) / 2f, (measuredHeight + arrowSize) / 2f, Android.Graphics.Path.Direction.Cw);
        }

        protected override void OnDraw(Canvas canvas)
        {     
            base.OnDraw(canvas);

            // Draw a circle
            canvas.DrawPath(circleShape, circleStroke);

            // Draw the center dot
            canvas.DrawPath(arrowShape, arrow);
        }
    }
}
