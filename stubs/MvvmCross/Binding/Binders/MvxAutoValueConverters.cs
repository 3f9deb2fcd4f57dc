// Stand-in for MvvmCross 5.1 (not served): converters a binding applies by itself for a pair of types.
using System;
using System.Collections.Generic;
using MvvmCross.Platform.Converters;

namespace MvvmCross.Binding.Binders
{
    public interface IMvxAutoValueConverters
    {
        IMvxValueConverter Find(Type viewModelType, Type viewType);

        void Register(Type viewModelType, Type viewType, IMvxValueConverter converter);
    }

    /// <summary>
    /// A binding that names no converter uses the one registered for the source value's type (or
    /// a base type of it) and the view property's type.
    /// </summary>
    public class MvxAutoValueConverters : IMvxAutoValueConverters
    {
        private readonly Dictionary<(Type, Type), IMvxValueConverter> _converters =
            new Dictionary<(Type, Type), IMvxValueConverter>();

        public IMvxValueConverter Find(Type viewModelType, Type viewType)
        {
            for (var t = viewModelType; t != null && viewType != null; t = t.BaseType)
            {
                if (_converters.TryGetValue((t, viewType), out var converter))
                {
                    return converter;
                }
            }
            return null;
        }

        public void Register(Type viewModelType, Type viewType, IMvxValueConverter converter)
        {
            _converters[(viewModelType, viewType)] = converter;
        }
    }
}
