// Stand-in for Mono.Android (not served): Android.Runtime.JNIEnv, reaching Java fields by handle.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace Android.Runtime
{
    /// <summary>
    /// Classes and fields are the stand-in's own .NET types and fields; the handles they are
    /// known by stay valid for the life of the process.
    /// </summary>
    public static class JNIEnv
    {
        private static readonly ConcurrentDictionary<Type, Java.Lang.Class> Classes = new ConcurrentDictionary<Type, Java.Lang.Class>();
        private static readonly ConcurrentDictionary<(Type, string), Java.Lang.Object> Fields = new ConcurrentDictionary<(Type, string), Java.Lang.Object>();

        public static IntPtr FindClass(string classname) => FindClass(Java.Lang.Class.ForName(classname.Replace('/', '.')).Type);

        public static IntPtr FindClass(Type type) => Classes.GetOrAdd(type, Java.Lang.Class.FromType).Handle;

        /// <summary>
        /// A field the class does not declare is an error, as in JNI.
        /// </summary>
        public static IntPtr GetFieldID(IntPtr jclass, string name, string sig)
        {
            var type = ((Java.Lang.Class)Java.Lang.Object.FromHandle(jclass)).Type;
            return Fields.GetOrAdd((type, name), key =>
            {
                var field = key.Item1.GetField(key.Item2, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                return field != null ? new FieldId(field) : throw new Java.Lang.NoSuchFieldError(key.Item2);
            }).Handle;
        }

        public static void SetField(IntPtr jobject, IntPtr jfieldID, IntPtr val) =>
            ((FieldId)Java.Lang.Object.FromHandle(jfieldID)).Field.SetValue(Java.Lang.Object.FromHandle(jobject), Java.Lang.Object.FromHandle(val));

        public static void SetField(IntPtr jobject, IntPtr jfieldID, int val) =>
            ((FieldId)Java.Lang.Object.FromHandle(jfieldID)).Field.SetValue(Java.Lang.Object.FromHandle(jobject), val);

        private sealed class FieldId : Java.Lang.Object
        {
            public FieldId(FieldInfo field)
            {
                Field = field;
            }

            public FieldInfo Field { get; }
        }
    }
}
