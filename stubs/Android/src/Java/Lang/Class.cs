// Stand-in for Mono.Android (not served): Java.Lang.Class, reflection over the stand-in's own classes.
using System;
using System.Linq;
using System.Reflection;
using Java.Lang.Reflect;

namespace Java.Lang
{
    /// <summary>
    /// Java member names are camelCase where the .NET names are PascalCase, so names are matched
    /// without regard to case.
    /// </summary>
    public sealed class Class : Object
    {
        private const BindingFlags Declared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        private readonly Type _type;

        private Class(Type type)
        {
            _type = type;
        }

        public static Class FromType(Type type) => new Class(type);

        public Method GetDeclaredMethod(string name, params Class[] parameterTypes)
        {
            var method = _type.GetMethods(Declared).FirstOrDefault(m =>
                string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)
                && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(parameterTypes.Select(p => p._type)));
            return method != null ? new Method(method) : throw new NoSuchMethodException(name);
        }

        public Field GetDeclaredField(string name)
        {
            var field = _type.GetField(name, Declared);
            return field != null ? new Field(field) : throw new NoSuchFieldException(name);
        }
    }
}
