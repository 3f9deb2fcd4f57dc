// Stand-in for Mono.Android (not served): Android.Content.Res.Resources, the app's resource tables.
using System;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// The host's screen and configuration, and the app's resources as its build packs them
    /// (ResourceTable). A look-up of an id the app does not hold throws, as on Android.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();

        public static Resources System { get; } = new Resources();

        internal ResourceTable Table => ResourceTable.App;

        public string GetString(int id) => Table.Text(Table.Value(id).Value.Trim());

        public Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => DrawableInflater.Inflate(this, id);

        /// <summary>
        /// A dimension's value in pixels, a float item's value as it stands.
        /// </summary>
        public void GetValue(int id, TypedValue outValue, bool resolveRefs)
        {
            var text = Table.Text(Table.Value(id).Value.Trim());
            outValue.Float = float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : Dimension(text);
        }

        public string GetResourceEntryName(int resid) => Table.NameOf(resid).Name;

        public int GetColor(int id, Theme theme) => ParseColor(Table.Text(Table.Value(id).Value.Trim()));

        public int GetInteger(int id) => int.Parse(Table.Text(Table.Value(id).Value.Trim()), CultureInfo.InvariantCulture);

        public bool GetBoolean(int id) => bool.Parse(Table.Text(Table.Value(id).Value.Trim()));

        public float GetDimension(int id) => Dimension(Table.Text(Table.Value(id).Value.Trim()));

        public int GetDimensionPixelSize(int id)
        {
            var pixels = GetDimension(id);
            var size = (int)(pixels + 0.5f);
            return size != 0 || pixels == 0 ? size : pixels > 0 ? 1 : -1;
        }

        /// <summary>
        /// The id of "name", "type/name" or "package:type/name" among the app's resources; unknown
        /// names, and the platform's own, have the id 0.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var package = name.Contains(':') ? name.Substring(0, name.IndexOf(':')) : defPackage;
            name = name.Substring(name.IndexOf(':') + 1);
            var type = name.Contains('/') ? name.Substring(0, name.IndexOf('/')) : defType;
            return package == "android" ? 0 : Table.IdOf(type, name.Substring(name.IndexOf('/') + 1));
        }

        /// <summary>
        /// "12dp", "8sp", "3px", ... in pixels of this screen.
        /// </summary>
        internal float Dimension(string text)
        {
            text = Table.Text(text).Trim();
            var units = new[] { ("dip", ComplexUnitType.Dip), ("dp", ComplexUnitType.Dip), ("sp", ComplexUnitType.Sp), ("pt", ComplexUnitType.Pt), ("px", ComplexUnitType.Px), ("in", ComplexUnitType.In), ("mm", ComplexUnitType.Mm) };
            foreach (var (suffix, unit) in units)
            {
                if (text.EndsWith(suffix, StringComparison.Ordinal))
                {
                    return TypedValue.ApplyDimension(unit, float.Parse(text.Substring(0, text.Length - suffix.Length), CultureInfo.InvariantCulture), DisplayMetrics);
                }
            }

            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" (a colour resource followed) as an ARGB value.
        /// </summary>
        internal int ParseColor(string text)
        {
            var hex = Table.Text(text).Trim().TrimStart('#');
            if (hex.Length <= 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }

            var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return (int)(hex.Length == 6 ? value | 0xff000000 : value);
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(int id) : base($"Resource ID #0x{id:x}")
            {
            }

            internal NotFoundException(string name) : base("No resource " + name)
            {
            }
        }

        /// <summary>
        /// The theme of a context; it holds no styles of its own.
        /// </summary>
        public sealed class Theme : Java.Lang.Object
        {
            /// <summary>
            /// Each attribute's value from the view's own attributes, else from its style="@style/x",
            /// else from the default style defStyleRes (with their parents); the theme itself holds
            /// no values. An attribute is known by its name in the Resource class (a styleable's
            /// "Name_attr" index fields, else the attr's own name).
            /// </summary>
            public TypedArray ObtainStyledAttributes(Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
            {
                var table = ResourceTable.App;
                var names = new string[attrs.Length];
                var styleable = table.ResourceClass?.GetNestedType("Styleable")?.GetFields()
                    .FirstOrDefault(f => ReferenceEquals(f.GetValue(null), attrs))?.Name;
                foreach (var field in table.ResourceClass?.GetNestedType("Styleable")?.GetFields() ?? new System.Reflection.FieldInfo[0])
                {
                    if (styleable != null && field.FieldType == typeof(int) && field.Name.StartsWith(styleable + "_", StringComparison.Ordinal))
                    {
                        var index = (int)field.GetValue(null);
                        if (index >= 0 && index < names.Length)
                        {
                            names[index] = field.Name.Substring(styleable.Length + 1);
                        }
                    }
                }

                var styles = new[] { set?.StyleAttribute ?? 0, defStyleRes }
                    .Where(id => table.TryNameOf(id).Type == "style").ToList();
                var values = new string[attrs.Length];
                for (var i = 0; i < attrs.Length; i++)
                {
                    var name = names[i] ?? table.TryNameOf(attrs[i]).Name;
                    if (name == null)
                    {
                        continue;
                    }

                    var android = name.StartsWith("android_", StringComparison.Ordinal);
                    name = android ? name.Substring(8) : name;
                    values[i] = set?.GetAttributeValue(android ? ResourceTable.AndroidNamespace : null, name)
                        ?? styles.Select(style => StyleItem(table, table.Value(style), android ? "android:" + name : name)).FirstOrDefault(v => v != null);
                }

                return new TypedArray(Application.Context.Resources, values);
            }

            /// <summary>
            /// An item of a style or of its parents (named, or the style's dotted prefix).
            /// </summary>
            private static string StyleItem(ResourceTable table, System.Xml.Linq.XElement style, string name)
            {
                while (style != null)
                {
                    var item = style.Elements("item").FirstOrDefault(e => (string)e.Attribute("name") == name);
                    if (item != null)
                    {
                        return item.Value.Trim();
                    }

                    var styleName = (string)style.Attribute("name");
                    var parent = ((string)style.Attribute("parent"))?.Replace("@style/", string.Empty)
                        ?? (styleName.Contains('.') ? styleName.Substring(0, styleName.LastIndexOf('.')) : null);
                    style = parent == null ? null : table.Value("style", parent);
                }

                return null;
            }
        }
    }
}
