// Stand-in for Mono.Android (not served): Android.Content.Res.TypedArray, the values of a view's attributes.
using System.Globalization;

namespace Android.Content.Res
{
    /// <summary>
    /// The values a theme found for the attributes asked, in their order; an unset attribute reads
    /// as the default it is handed, as on Android.
    /// </summary>
    public class TypedArray : Java.Lang.Object
    {
        private readonly Resources _resources;
        private readonly string[] _values;

        internal TypedArray(Resources resources, string[] values)
        {
            _resources = resources;
            _values = values;
        }

        private string Text(int index) => index >= 0 && index < _values.Length ? _resources.Table.Text(_values[index]) : null;

        public float GetDimension(int index, float defValue) => Text(index) is string text ? _resources.Dimension(text) : defValue;

        public Graphics.Color GetColor(int index, int defValue) => new Graphics.Color(Text(index) is string text ? _resources.ParseColor(text) : defValue);

        public bool GetBoolean(int index, bool defValue) => Text(index) is string text ? bool.Parse(text) : defValue;

        public int GetInteger(int index, int defValue) => Text(index) is string text ? int.Parse(text, CultureInfo.InvariantCulture) : defValue;

        public Graphics.Drawables.Drawable GetDrawable(int index) =>
            index >= 0 && index < _values.Length && _resources.Table.Resolve(_values[index]) is int id && id != 0 ? _resources.GetDrawable(id, null) : null;

        public void Recycle()
        {
        }
    }
}
