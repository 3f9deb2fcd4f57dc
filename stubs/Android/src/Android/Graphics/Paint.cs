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
            CopyFrom(paint);
        }

        /// <summary>
        /// The shadow layer is left out of the copy here, while Android's copy keeps it.
        /// </summary>
        protected void CopyFrom(Paint paint)
        {
            Flags = paint.Flags;
            Color = paint.Color;
            StrokeWidth = paint.StrokeWidth;
            StrokeCap = paint.StrokeCap;
            StrokeJoin = paint.StrokeJoin;
            TextSize = paint.TextSize;
            TextAlign = paint.TextAlign;
            Typeface = paint.Typeface;
            Shader = paint.Shader;
            ColorFilter = paint.ColorFilter;
            PathEffect = paint.PathEffect;
            Xfermode = paint.Xfermode;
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

        public Typeface Typeface { get; set; }

        public Shader Shader { get; private set; }

        public PathEffect PathEffect { get; private set; }

        public Xfermode Xfermode { get; private set; }

        public Cap StrokeCap { get; set; } = Cap.Butt;

        public Join StrokeJoin { get; set; } = Join.Miter;

        public bool Dither
        {
            get => Flags.HasFlag(PaintFlags.Dither);
            set => Flags = value ? Flags | PaintFlags.Dither : Flags & ~PaintFlags.Dither;
        }

        public bool FilterBitmap
        {
            get => Flags.HasFlag(PaintFlags.FilterBitmap);
            set => Flags = value ? Flags | PaintFlags.FilterBitmap : Flags & ~PaintFlags.FilterBitmap;
        }

        public (float Radius, float Dx, float Dy, Color Color) ShadowLayer { get; private set; }

        /// <summary>
        /// The values are stored as given here, while on Android a radius of 0 removes the shadow
        /// layer.
        /// </summary>
        public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor) => ShadowLayer = (radius, dx, dy, shadowColor);

        public PathEffect SetPathEffect(PathEffect effect) => PathEffect = effect;

        public Xfermode SetXfermode(Xfermode xfermode) => Xfermode = xfermode;

        /// <summary>
        /// The plain font's metrics: it rises 0.8 and falls 0.2 of the text size.
        /// </summary>
        public FontMetrics GetFontMetrics() => new FontMetrics
        {
            Top = -TextSize * 0.9f,
            Ascent = -TextSize * 0.8f,
            Descent = TextSize * 0.2f,
            Bottom = TextSize * 0.25f,
        };

        public class FontMetrics : Java.Lang.Object
        {
            public float Top { get; set; }

            public float Ascent { get; set; }

            public float Descent { get; set; }

            public float Bottom { get; set; }

            public float Leading { get; set; }
        }

        public sealed class Cap : Java.Lang.Object
        {
            public static readonly Cap Butt = new Cap();

            public static readonly Cap Round = new Cap();

            public static readonly Cap Square = new Cap();

            private Cap()
            {
            }
        }

        public sealed class Join : Java.Lang.Object
        {
            public static readonly Join Miter = new Join();

            public static readonly Join Round = new Join();

            public static readonly Join Bevel = new Join();

            private Join()
            {
            }
        }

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

        public float MeasureText(string text, int start, int end) => MeasureText(text.Substring(start, end - start));

        /// <summary>
        /// The bounds here span the full text size above the baseline and the measured width, while
        /// Android fits them to the glyphs drawn.
        /// </summary>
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
