// Stand-in for Mono.Android (not served): Android.Text.StaticLayout and Layout, text broken into lines.
using System;
using System.Linq;

namespace Android.Text
{
    /// <summary>
    /// Lines of text laid out in a width.
    /// </summary>
    public abstract class Layout : Java.Lang.Object
    {
        public abstract int Height { get; }

        public abstract int LineCount { get; }

        public sealed class Alignment : Java.Lang.Object
        {
            public static readonly Alignment AlignNormal = new Alignment();
            public static readonly Alignment AlignOpposite = new Alignment();
            public static readonly Alignment AlignCenter = new Alignment();

            private Alignment()
            {
            }
        }
    }

    /// <summary>
    /// Words go on a line while they fit the width in the paint's plain font; each line is as high
    /// as the font times the spacing, plus the extra.
    /// </summary>
    public class StaticLayout : Layout
    {
        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
        {
            if (width < 0)
            {
                throw new Java.Lang.IllegalArgumentException("Layout: " + width + " < 0");
            }

            var lines = 0;
            foreach (var paragraph in (source ?? string.Empty).Split('\n'))
            {
                lines++;
                var line = string.Empty;
                foreach (var word in paragraph.Split(' ').Where(w => w.Length > 0))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && paint.MeasureText(candidate) > width)
                    {
                        lines++;
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
            }

            var metrics = paint.GetFontMetrics();
            var lineHeight = (metrics.Descent - metrics.Ascent) * spacingmult + spacingadd;
            LineCount = lines;
            Height = (int)Math.Ceiling(lines * lineHeight + (includepad ? metrics.Bottom - metrics.Descent + metrics.Ascent - metrics.Top : 0));
        }

        public override int Height { get; }

        public override int LineCount { get; }
    }
}
