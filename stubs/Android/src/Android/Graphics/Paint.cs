// Stand-in for Mono.Android (not served): Android.Graphics.Paint, how things are drawn.
using System;

namespace Android.Graphics
{
    /// <summary>
    /// Keeps the settings made on it. Text is measured in a plain font whose glyphs are all half as
    /// wide as the text size.
    /// </summary>
    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
        }

        public Paint(Paint paint)
        {
            Flags = paint.Flags;
            Color = paint.Color;
            StrokeWidth = paint.StrokeWidth;
            TextSize = paint.TextSize;
            TextAlign = paint.TextAlign;
            Typeface = paint.Typeface;
            _style = paint._style;
        }

        private Style _style = Style.Fill;

        public PaintFlags Flags { get; set; }

        public Color Color { get; set; } = Color.Black;

        public int Alpha
        {
            get => Color.A;
            set => Color = new Color(Color.R, Color.G, Color.B, (byte)value);
        }

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; } = 12f;

        public Align TextAlign { get; set; } = Align.Left;

        public Typeface Typeface { get; private set; }

        public Shader Shader { get; private set; }

        public ColorFilter ColorFilter { get; private set; }

        public bool AntiAlias
        {
            get => Flags.HasFlag(PaintFlags.AntiAlias);
            set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias;
        }

        public Style GetStyle() => _style;

        public void SetStyle(Style style) => _style = style;

        public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;

        public Shader SetShader(Shader shader) => Shader = shader;

        public ColorFilter SetColorFilter(ColorFilter filter) => ColorFilter = filter;

        public void SetARGB(int a, int r, int g, int b) => Color = new Color(r, g, b, a);

        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize / 2f;

        public void GetTextBounds(string text, int start, int end, Rect bounds) =>
            bounds.Set(0, (int)-Math.Ceiling(TextSize), (int)Math.Ceiling(MeasureText(text.Substring(start, end - start))), 0);

        public enum Align
        {
            Left = 0,
            Center = 1,
            Right = 2,
        }

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style();

            public static readonly Style Stroke = new Style();

            public static readonly Style FillAndStroke = new Style();

            private Style()
            {
            }
        }
    }
}
