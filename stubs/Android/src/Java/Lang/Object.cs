// Stand-in for Mono.Android (not served): Java.Lang.Object, the base of every Java-backed class.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// No Java object stands behind the stand-in, so there is no handle to keep or release.
    /// </summary>
    public class Object : IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public Class Class => Class.FromType(GetType());

        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// A boxed Java number read as a .NET number; any other object does not convert.
        /// </summary>
        public static explicit operator float(Object value) => ((Number)value).FloatValue();

        public static explicit operator int(Object value) => ((Number)value).IntValue();

        public static explicit operator double(Object value) => ((Number)value).DoubleValue();

        public static explicit operator long(Object value) => ((Number)value).LongValue();
    }
}
