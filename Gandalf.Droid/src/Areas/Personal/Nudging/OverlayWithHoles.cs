/*
 * Draws a translucent full-view fill with rectangular cut-outs: SetHoles stores the rectangles and
 * schedules a redraw, then Draw paints the fill and clears each rectangle out of it.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Areas.Personal.Nudging
{

    public class OverlayWithHoles : View
    {
        RectF[] holeRects;
        Paint paint;
        public OverlayWithHoles(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            paint = new Paint();
            paint.AntiAlias = true;
            paint.Color = ContextCompatHelper.GetColorObject(Context, Resource.Color.decoratorBackground);
            paint.SetStyle(Paint.Style.Fill);

            // The 0.7 alpha applies to the whole view, so the fill stays partly see-through.
            this.Alpha = 0.7f;
        }

        public void SetHoles(RectF[] rect)
        {
            holeRects = rect;
            // PostInvalidate queues the redraw, so this can also be called off the UI thread.
            this.PostInvalidate();
        }

        public override void Draw(Canvas canvas)
        {
            // The shared paint is left in Clear mode by the previous draw, so it must be reset to
            // Src here, or DrawPaint would clear the whole view.
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Src));
            canvas.DrawPaint(paint);

            // A null or empty array gives a plain fill with no holes.
            if (holeRects != null && holeRects.Length > 0)
            {
                paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Clear));

                for (int i = 0; i < holeRects.Length; i++)
                {
                    canvas.DrawRect(holeRects[i], paint);
                }
            }
        }
    }
}
