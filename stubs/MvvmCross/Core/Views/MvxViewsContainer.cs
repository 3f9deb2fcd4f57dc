// Stand-in for MvvmCross 5.1 (not served): which view shows which view model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Exceptions;

namespace MvvmCross.Core.Views
{
    public interface IMvxView : IMvxDataConsumer
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public interface IMvxViewsContainer
    {
        void Add(Type viewModelType, Type viewType);

        Type GetViewType(Type viewModelType);
    }

    /// <summary>
    /// Views are found in the given assemblies: a concrete IMvxView whose ViewModel property has
    /// a view model class type (not MvxNullViewModel) shows that type.
    /// </summary>
    public class MvxViewsContainer : IMvxViewsContainer
    {
        private readonly Dictionary<Type, Type> _views = new Dictionary<Type, Type>();

        public void Add(Type viewModelType, Type viewType)
        {
            _views[viewModelType] = viewType;
        }

        public Type GetViewType(Type viewModelType)
        {
            if (viewModelType != null && _views.TryGetValue(viewModelType, out var viewType))
            {
                return viewType;
            }
            throw new MvxException("View not found for {0}", viewModelType?.FullName);
        }

        public void AddAll(IEnumerable<Assembly> viewAssemblies)
        {
            foreach (var viewType in viewAssemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(IMvxView).IsAssignableFrom(t)))
            {
                var viewModelType = ViewModelTypeOf(viewType);
                if (viewModelType != null)
                {
                    Add(viewModelType, viewType);
                }
            }
        }

        /// <summary>
        /// The view model class a view's ViewModel property declares (the nearest declaration),
        /// or null for none, an interface or MvxNullViewModel.
        /// </summary>
        public static Type ViewModelTypeOf(Type viewType)
        {
            for (var t = viewType; t != null; t = t.BaseType)
            {
                var property = t.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    var type = property.PropertyType;
                    return typeof(IMvxViewModel).IsAssignableFrom(type) && type != typeof(IMvxViewModel)
                           && type != typeof(MvxNullViewModel) && !type.IsInterface ? type : null;
                }
            }
            return null;
        }
    }
}
