/*
 * Draws the label on one line, shrinking the paint's text size until the text fits the view's
 * width.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Gandalf.Droid.Shared.ViewControls;

namespace Gandalf.Droid.Areas.Main
{
    public class AutosizeLabelControl : LabelControl
    {
        public AutosizeLabelControl(Context context) : base(context)
        {
        }

        public AutosizeLabelControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AutosizeLabelControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            var growing = false;
            var textSize = Paint.TextSize;
            Paint.Color = new Color(TextColors.DefaultColor);
            var s = Text;
            var w = Width;
            // Example: at size 30, with text that fits only at 22, steps of 5 give 25 then 20.
            // Undoing one step gives 25, and steps of 1 then end at 22.
            while (Paint.MeasureText(s) > w && Paint.TextSize > 5f)
            {
                Paint.TextSize -= 5f;
                growing = true;
            }
            if (growing)
            {
                Paint.TextSize += 5f;
            }
            while (Paint.MeasureText(s) > w && Paint.TextSize > 1f)
            {
                Paint.TextSize -= 1f;
                growing = true;
            }
            var fm = Paint.GetFontMetrics();
            // Shrunk text starts at x 0 with its descent ending at the bottom edge. Text that
            // fitted at once has its ascent at the top and is centred.
            var b = growing ? Height - fm.Descent : -fm.Ascent;
            var x = growing ? 0f: (w - Paint.MeasureText(s)) / 2f;
            canvas.DrawText(s, x, b, Paint);
            // Restoring the size lets each draw start again from the configured size.
            Paint.TextSize = textSize;
        }
    }
}
