// Stand-in for Mono.Android (not served): Android.Graphics.Typeface, a font and its style.
namespace Android.Graphics
{
    public sealed class Typeface : Java.Lang.Object
    {
        private Typeface(string familyName, TypefaceStyle style)
        {
            FamilyName = familyName;
            Style = style;
        }

        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

        public static Typeface DefaultBold { get; } = new Typeface("sans-serif", TypefaceStyle.Bold);

        public static Typeface SansSerif { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

        public string FamilyName { get; }

        public TypefaceStyle Style { get; }

        public bool IsBold => Style.HasFlag(TypefaceStyle.Bold);

        public bool IsItalic => Style.HasFlag(TypefaceStyle.Italic);

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);

        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.FamilyName ?? Default.FamilyName, style);

        /// <summary>
        /// The host reads no font files: the font is known by its asset path.
        /// </summary>
        public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path) => new Typeface(path, TypefaceStyle.Normal);
    }
}
