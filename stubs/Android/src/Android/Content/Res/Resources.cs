// Stand-in for Mono.Android (not served): Android.Content.Res.Resources, the app's resource tables.
using System;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// The host's screen and configuration. The host compiles no resource tables of the app, so a
    /// look-up by id finds nothing and throws, as Android does for an id it does not know.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();

        public static Resources System { get; } = new Resources();

        public string GetString(int id) => throw new NotFoundException(id);

        public Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => throw new NotFoundException(id);

        public void GetValue(int id, TypedValue outValue, bool resolveRefs) => throw new NotFoundException(id);

        public string GetResourceEntryName(int resid) => throw new NotFoundException(resid);

        public int GetColor(int id, Theme theme) => throw new NotFoundException(id);

        public int GetInteger(int id) => throw new NotFoundException(id);

        public bool GetBoolean(int id) => throw new NotFoundException(id);

        public float GetDimension(int id) => throw new NotFoundException(id);

        public int GetDimensionPixelSize(int id) => throw new NotFoundException(id);

        /// <summary>
        /// Unknown names have the id 0, as on Android.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => 0;

        public class NotFoundException : Exception
        {
            public NotFoundException(int id) : base($"Resource ID #0x{id:x}")
            {
            }
        }

        /// <summary>
        /// The theme of a context; it holds no styles of its own.
        /// </summary>
        public sealed class Theme : Java.Lang.Object
        {
            /// <summary>
            /// The host reads no layout attributes or styles, so every attribute is unset.
            /// </summary>
            public TypedArray ObtainStyledAttributes(Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray();
        }
    }
}
