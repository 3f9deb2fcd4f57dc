using Android.Content;
using Android.Graphics;
using Android.Util;
using Gandalf.Droid.Shared.ViewControls;

namespace Gandalf.Droid.Areas.Main
{
    public class SingleLineLabelControl : LabelControl
    {
        public SingleLineLabelControl(Context context) : base(context)
        {
        }

        public SingleLineLabelControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SingleLineLabelControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        /// <summary>
        /// Draws the text upper-cased on one line, centred, shrinking the font until it fits the
        /// width.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            float textSize = Paint.TextSize;
            Paint.Color = new Color(TextColors.DefaultColor);
            string s = Text.ToUpper();
            float w = Width;
            // Steps down by 1 until the text fits. With zero width and non-empty text this loop
            // does not end by fitting, so it stops once the size cannot step down further.
            while (Paint.TextSize > 1f && Paint.MeasureText(s) > w)
            {
                Paint.TextSize -= 1f;
            }
            Paint.FontMetrics fm = Paint.GetFontMetrics();
            // The baseline sits so the descent touches the bottom edge.
            float b = Height - fm.Descent;
            canvas.DrawText(s, (Width - Paint.MeasureText(s)) / 2f, b, Paint);
            // The original size is restored so that each draw starts from the configured size.
            Paint.TextSize = textSize;
        }
    }
}
