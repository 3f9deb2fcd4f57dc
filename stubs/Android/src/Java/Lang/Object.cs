// Stand-in for Mono.Android (not served): Java.Lang.Object, the base of every Java-backed class.
using System;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// No Java object stands behind the stand-in: an object's handle is a (weak) handle to the
    /// .NET object itself, given out on first use and zero once the object is disposed.
    /// </summary>
    public class Object : IDisposable
    {
        private GCHandle _handle;
        private bool _disposed;

        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public Class Class => Class.FromType(GetType());

        public IntPtr Handle
        {
            get
            {
                lock (this)
                {
                    if (_disposed)
                    {
                        return IntPtr.Zero;
                    }

                    if (!_handle.IsAllocated)
                    {
                        _handle = GCHandle.Alloc(this, GCHandleType.Weak);
                    }

                    return GCHandle.ToIntPtr(_handle);
                }
            }
        }

        internal static Object FromHandle(IntPtr handle) => handle == IntPtr.Zero ? null : (Object)GCHandle.FromIntPtr(handle).Target;

        public void Dispose()
        {
            Dispose(true);
            lock (this)
            {
                _disposed = true;
                if (_handle.IsAllocated)
                {
                    _handle.Free();
                }
            }

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// A .NET string or int boxed as a Java object, as Java.Lang.String or Integer.
        /// </summary>
        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static implicit operator Object(int value) => new Integer(value);

        public static explicit operator string(Object value) => value?.ToString();

        /// <summary>
        /// A boxed Java number read as a .NET number; any other object does not convert.
        /// </summary>
        public static explicit operator float(Object value) => ((Number)value).FloatValue();

        public static explicit operator int(Object value) => ((Number)value).IntValue();

        public static explicit operator double(Object value) => ((Number)value).DoubleValue();

        public static explicit operator long(Object value) => ((Number)value).LongValue();
    }
}
