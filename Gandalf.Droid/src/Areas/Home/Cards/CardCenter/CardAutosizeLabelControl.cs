/*
 * Draws the label's text itself on a single line, shrinking the paint's text size until the
 * measured text fits the view width. The size is restored after drawing, so every draw starts
 * again from the configured size.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Gandalf.Droid.Areas.Home.Cards.CardCenter
{
    public class CardAutosizeLabelControl : TextView
    {
        public CardAutosizeLabelControl(Context context) : base(context)
        {

        }

        public CardAutosizeLabelControl(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {

        }

        public CardAutosizeLabelControl(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {

        }

        protected override void OnDraw(Canvas canvas)
        {
            bool sizeChanged = false;
            var originalSize = Paint.TextSize;
            Paint.Color = new Color(this.TextColors.DefaultColor);

            var text = Text;
            var w = Width;
            if (w == 0)
                return;

            // A coarse pass drops the size by 5 until the text fits, then backs off one step for a
            // fine pass by 1. Example: from 30 with text fitting at 22, the coarse pass reaches
            // 20, returns to 25, and the fine pass stops at 22.
            while (Paint.MeasureText(text, 0, text.Length) > w && Paint.TextSize > 5.0f)
            {
                Paint.TextSize -= 5.0f;
                sizeChanged = true;
            }
            if (sizeChanged)
                Paint.TextSize += 5;
            while (Paint.MeasureText(text, 0, text.Length) > w && Paint.TextSize > 1.0f)
            {
                Paint.TextSize -= 1.0f;
                sizeChanged = true;
            }

            var fm = Paint.GetFontMetrics();
            // Ascent is negative, so subtracting it moves the baseline down by half the glyph
            // height above the baseline.
            var y = (Height - fm.Ascent) / 2.0f;
            // Text that had to shrink starts at the left edge; text that fits is centered.
            var x = (sizeChanged ? 0 : (w - Paint.MeasureText(text, 0, text.Length)) / 2.0f);

            canvas.DrawText(text, x, y, Paint);

            Paint.TextSize = originalSize;
        }
    }
}
