/*
 * Measures the height of wrapped text with a StaticLayout, and applies a FontStyle's size and
 * typeface to a Paint.
 */
using Android.Content;

namespace Gandalf.Droid.Extensions
{
    using System;

    using Android.Graphics;
    using Android.Text;
    using Android.Util;

    using global::Common.Logging;


    public static class TextPaintExtensions
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(TextPaintExtensions));

        public static int GetTextViewHeight(this TextPaint paint, string testText, int customWidth)
        {
            // Stays -1 when building the layout throws, so callers can tell that measuring failed.
            int result = -1;
            try
            {
                // The layout wraps at customWidth with a line-spacing multiplier of 1 and no extra
                // spacing, so Height covers every wrapped line.
                using (var layout = new StaticLayout(testText, paint, customWidth, Layout.Alignment.AlignNormal, 1, 0, true))
                {
                    result = layout.Height;
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception thrown in TextPaintExtensions.GetTextViewHeight");
            }

            return result;
        }

        public static void SetFontStyle(this Paint TextPaint, FontStyle fontStyle, Context context)
        {
            // FontStyle.Size is treated as dp and converted to pixels with the display density.
            TextPaint.TextSize = TypedValue.ApplyDimension(ComplexUnitType.Dip, fontStyle.Size,
                                                           context.Resources.DisplayMetrics);
            TextPaint.SetTypeface(TypefaceHelper.GetTypefaceFromString(fontStyle.FullName));
        }
    }
}
