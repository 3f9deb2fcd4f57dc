// Stand-in for Mono.Android (not served): Android.Content.Res.TypedArray, the values of a view's attributes.
namespace Android.Content.Res
{
    /// <summary>
    /// Holds no values: each read gives the default it is handed, as Android does for an unset
    /// attribute.
    /// </summary>
    public class TypedArray : Java.Lang.Object
    {
        internal TypedArray()
        {
        }

        public float GetDimension(int index, float defValue) => defValue;

        public Graphics.Color GetColor(int index, int defValue) => new Graphics.Color(defValue);

        public bool GetBoolean(int index, bool defValue) => defValue;

        public int GetInteger(int index, int defValue) => defValue;

        public Graphics.Drawables.Drawable GetDrawable(int index) => null;

        public void Recycle()
        {
        }
    }
}
