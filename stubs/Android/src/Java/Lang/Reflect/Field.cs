// Stand-in for Mono.Android (not served): Java.Lang.Reflect.Field, over a .NET field.
using System;
using System.Reflection;

namespace Java.Lang.Reflect
{
    public sealed class Field : Object
    {
        private readonly FieldInfo _field;

        internal Field(FieldInfo field)
        {
            _field = field;
        }

        /// <summary>
        /// .NET reflection reaches private fields without being asked, so this only keeps the flag.
        /// </summary>
        public bool Accessible { get; set; }

        /// <summary>
        /// The receiver is null for a static field.
        /// </summary>
        public int GetInt(object receiver) => Convert.ToInt32(_field.GetValue(receiver));

        public Object Get(Object receiver) => (Object)_field.GetValue(receiver);

        public void Set(Object receiver, Object value) => _field.SetValue(receiver, value);
    }
}
