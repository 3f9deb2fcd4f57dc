/*
 * Applies a FontStyle to a TextView: size, typeface, gravity, color, line spacing and caps, and,
 * when both indents are set, a leading-margin span over the current text.
 */
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using MvvmCross.Platform;
using static Android.Graphics.Typeface;
using static Android.Widget.TextView;

namespace Gandalf.Droid.Extensions
{
    public static class TextViewExtensions
    {
        public static void SetTextStyle(this TextView textView, FontStyle fontStyle)
        {
            // Unlike the Paint path, no dp conversion is done here; the TextView.TextSize setter
            // takes sp units.
            textView.TextSize = fontStyle.Size;
            textView.Typeface = TypefaceHelper.GetTypefaceFromString(fontStyle.FullName);
            textView.Gravity = fontStyle.HorizontalAlignment.ToGravityFlags();
            textView.SetTextColor(fontStyle.TextColor.ToDroidColor());

            //Set LineSpace, if Line space have EM unit - convert from dp to pixels - if PX - leave the value as it is
            if (fontStyle.LineSpaceUnit == LineSpaceUnit.Em)
                textView.SetLineSpacing(textView.Context.GetPxValue(fontStyle.LineSpace), 1); //NOTE! get the dp size (line space size) and convert it into pixels
            else if (fontStyle.LineSpaceUnit == LineSpaceUnit.Px)
                textView.SetLineSpacing(0, fontStyle.LineSpace);
            
            // This is set before the indent check, so it still applies when the method returns
            // early below.
            textView.SetAllCaps(fontStyle.ForceToUpperCase);

            // The span is added only when both indents are positive; if either is zero, no
            // indentation is applied.
            if (fontStyle.HangingHeadIndent > 0 && fontStyle.FirstLineHeadIndent > 0)
            {
                // The span wraps existing text, so this must run after the text is set; otherwise
                // a warning is logged and indentation is skipped.
                if (string.IsNullOrWhiteSpace(textView.Text))
                {
                    MvvmCross.Platform.Platform.MvxTrace.Warning($"Cannot set HangingHeadIndent && FirstLineHeadIndent on textview, because textview's text IsNullOrWhiteSpace!");
                    return;
                }
                
                var spannable = new SpannableStringBuilder(textView.Text);

                // The first-line indent and the indent for the remaining lines are converted to
                // pixels, and the span covers the whole text.
                spannable.SetSpan(new LeadingMarginSpanStandard(textView.Context.GetPxValue(fontStyle.FirstLineHeadIndent), textView.Context.GetPxValue(fontStyle.HangingHeadIndent)),
                0, spannable.Length(), SpanTypes.ExclusiveExclusive);

                textView.SetText(spannable, BufferType.Spannable);
            }
        }
    }
}
