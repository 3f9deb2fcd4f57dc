// Stand-in for Mono.Android (not served): Java.Lang.Class, reflection over the stand-in's own classes.
using System;
using System.Linq;
using System.Reflection;
using Android.Runtime;
using Java.Lang.Reflect;

namespace Java.Lang
{
    /// <summary>
    /// Java member names are camelCase where the .NET names are PascalCase, so names are matched
    /// without regard to case. A class's Java name is the one it is registered under, else its
    /// .NET name.
    /// </summary>
    public sealed class Class : Object
    {
        private const BindingFlags Declared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        private Class(System.Type type)
        {
            Type = type;
        }

        internal System.Type Type { get; }

        public string Name => Type.GetCustomAttribute<RegisterAttribute>(false)?.Name.Replace('/', '.') ?? Type.FullName;

        public static Class FromType(System.Type type) => new Class(type);

        /// <summary>
        /// Finds the class among the loaded assemblies by its Java name.
        /// </summary>
        public static Class ForName(string className)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.FullName == className || t.GetCustomAttribute<RegisterAttribute>(false)?.Name.Replace('/', '.') == className);
            return type != null ? new Class(type) : throw new ClassNotFoundException(className);
        }

        public Method GetDeclaredMethod(string name, params Class[] parameterTypes)
        {
            var method = Type.GetMethods(Declared).FirstOrDefault(m =>
                string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)
                && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(parameterTypes.Select(p => p.Type)));
            return method != null ? new Method(method) : throw new NoSuchMethodException(name);
        }

        public Field GetDeclaredField(string name)
        {
            var field = Type.GetField(name, Declared);
            return field != null ? new Field(field) : throw new NoSuchFieldException(name);
        }
    }
}
