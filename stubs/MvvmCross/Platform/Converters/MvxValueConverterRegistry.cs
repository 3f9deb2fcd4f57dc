// Stand-in for MvvmCross 5.1 (not served): value converters known by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Platform.Converters
{
    public interface IMvxValueConverterLookup
    {
        IMvxValueConverter Find(string converterName);
    }

    public interface IMvxValueConverterRegistry
    {
        void AddOrOverwrite(string name, IMvxValueConverter converter);
    }

    public class MvxValueConverterRegistry : IMvxValueConverterLookup, IMvxValueConverterRegistry
    {
        private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

        public IMvxValueConverter Find(string converterName)
        {
            return converterName != null && _converters.TryGetValue(converterName, out var converter) ? converter : null;
        }

        public void AddOrOverwrite(string name, IMvxValueConverter converter)
        {
            _converters[name] = converter;
        }
    }

    public static class MvxValueConverterRegistryExtensions
    {
        /// <summary>
        /// Registers one instance of each public converter class of the assembly that has a
        /// parameterless constructor, named after the class without its "ValueConverter" (or
        /// "Converter") ending: OrientationValueConverter is "Orientation".
        /// </summary>
        public static void Fill(this IMvxValueConverterRegistry registry, Assembly assembly)
        {
            var converterTypes = assembly.GetTypes().Where(t => t.IsPublic && !t.IsAbstract && !t.IsGenericTypeDefinition
                && typeof(IMvxValueConverter).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
            foreach (var type in converterTypes)
            {
                registry.AddOrOverwrite(NameOf(type), (IMvxValueConverter)Activator.CreateInstance(type));
            }
        }

        /// <summary>
        /// Only a ValueConverter or Converter ending is removed here, and a name that is just the
        /// ending stays whole. MvvmCross also drops a leading Mvx, so MvxVisibilityValueConverter
        /// is named Visibility there but MvxVisibility in this stub.
        /// </summary>
        public static string NameOf(Type converterType)
        {
            var name = converterType.Name;
            foreach (var ending in new[] { "ValueConverter", "Converter" })
            {
                if (name.EndsWith(ending, StringComparison.Ordinal) && name.Length > ending.Length)
                {
                    return name.Substring(0, name.Length - ending.Length);
                }
            }
            return name;
        }
    }
}
