// Stand-in for MvvmCross 5.1 (not served): the binding name used when a binding names no view property.
using System;
using System.Collections.Generic;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingNameLookup
    {
        string DefaultFor(Type type);
    }

    public interface IMvxBindingNameRegistry
    {
        void AddOrOverwrite(Type type, string name);
    }

    /// <summary>
    /// The name registered for the view's type, else for one of its interfaces, else for its
    /// nearest base type; null when there is none.
    /// </summary>
    public class MvxBindingNameRegistry : IMvxBindingNameLookup, IMvxBindingNameRegistry
    {
        private readonly Dictionary<Type, string> _names = new Dictionary<Type, string>();

        public void AddOrOverwrite(Type type, string name)
        {
            _names[type] = name;
        }

        public string DefaultFor(Type type)
        {
            if (_names.TryGetValue(type, out var name))
            {
                return name;
            }
            foreach (var face in type.GetInterfaces())
            {
                if (_names.TryGetValue(face, out name))
                {
                    return name;
                }
            }
            for (var t = type.BaseType; t != null; t = t.BaseType)
            {
                if (_names.TryGetValue(t, out name))
                {
                    return name;
                }
            }
            return null;
        }
    }
}
