// Stand-in for MvvmCross 5.1 (not served): turns navigation arguments into string pairs and back.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Core.Platform
{
    /// <summary>
    /// Navigation carries only strings: simple values (string and value types with a string
    /// form: numbers, bool, enums, Guid, dates) go as invariant text; other properties are left
    /// out.
    /// </summary>
    public static class MvxSimplePropertyDictionaryExtensionMethods
    {
        public static IDictionary<string, string> ToSimplePropertyDictionary(this object input)
        {
            if (input == null)
            {
                return new Dictionary<string, string>();
            }
            if (input is IDictionary<string, string> dictionary)
            {
                return dictionary;
            }
            return input.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType))
                .ToDictionary(p => p.Name, p => Write(p.GetValue(input), p.PropertyType));
        }

        /// <summary>
        /// A simple type is read from the entry under name; any other type is made with its
        /// parameterless constructor and its simple properties are filled from the entries of the
        /// same names.
        /// </summary>
        public static object Read(this IDictionary<string, string> data, Type type, string name, object fallback)
        {
            if (IsSimple(type))
            {
                return data.TryGetValue(name, out var text) ? Parse(text, type, name, fallback) : fallback;
            }
            var instance = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && IsSimple(p.PropertyType) && data.ContainsKey(p.Name)))
            {
                property.SetValue(instance, Parse(data[property.Name], property.PropertyType, property.Name,
                    property.GetValue(instance)));
            }
            return instance;
        }

        public static bool IsSimple(Type type)
        {
            return type == typeof(string)
                || (type.IsValueType && TypeDescriptor.GetConverter(type).CanConvertFrom(typeof(string)));
        }

        private static string Write(object value, Type type)
        {
            return value == null ? null : TypeDescriptor.GetConverter(type).ConvertToInvariantString(value);
        }

        private static object Parse(string text, Type type, string name, object fallback)
        {
            if (text == null)
            {
                return fallback;
            }
            try
            {
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is NotSupportedException
                                      || e.InnerException is FormatException || e.InnerException is OverflowException)
            {
                MvxTrace.Warning("Cannot read {0} '{1}' as {2}", name, text, type.Name);
                return fallback;
            }
        }
    }
}
