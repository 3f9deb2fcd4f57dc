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
        /// The receiver is null for a static field.
        /// </summary>
        public int GetInt(object receiver) => Convert.ToInt32(_field.GetValue(receiver));
    }
}
