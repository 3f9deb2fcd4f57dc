// Stand-in for MvvmCross 5.1 (not served): finds the target binding for a view and a binding name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public class MvxTypeAndNamePair
    {
        public MvxTypeAndNamePair(Type type, string name)
        {
            Type = type;
            Name = name;
        }

        public Type Type { get; }

        public string Name { get; }
    }

    public interface IMvxTargetBindingFactory
    {
        IMvxTargetBinding CreateBinding(object target, string targetName);
    }

    public interface IMvxPluginTargetBindingFactory : IMvxTargetBindingFactory
    {
        IEnumerable<MvxTypeAndNamePair> SupportedTypes { get; }
    }

    public interface IMvxTargetBindingFactoryRegistry : IMvxTargetBindingFactory
    {
        void RegisterFactory(IMvxPluginTargetBindingFactory factory);
    }

    /// <summary>
    /// A factory registered for the name and the view's type (or the nearest base type, then an
    /// interface) makes the binding; a later registration for the same type and name replaces an
    /// earlier one. Without one, a public property of that name is bound, else a public event of
    /// that name is bound to a command; else there is no binding (null).
    /// </summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly Dictionary<(Type, string), IMvxPluginTargetBindingFactory> _factories =
            new Dictionary<(Type, string), IMvxPluginTargetBindingFactory>();

        public void RegisterFactory(IMvxPluginTargetBindingFactory factory)
        {
            foreach (var supported in factory.SupportedTypes)
            {
                _factories[(supported.Type, supported.Name)] = factory;
            }
        }

        public IMvxTargetBinding CreateBinding(object target, string targetName)
        {
            if (target == null || string.IsNullOrEmpty(targetName))
            {
                return null;
            }
            var type = target.GetType();
            for (var t = type; t != null; t = t.BaseType)
            {
                if (_factories.TryGetValue((t, targetName), out var factory))
                {
                    return factory.CreateBinding(target, targetName);
                }
            }
            foreach (var face in type.GetInterfaces())
            {
                if (_factories.TryGetValue((face, targetName), out var factory))
                {
                    return factory.CreateBinding(target, targetName);
                }
            }
            var property = FindProperty(type, targetName);
            if (property != null)
            {
                return new MvxPropertyInfoTargetBinding(target, property);
            }
            var eventInfo = type.GetEvent(targetName, BindingFlags.Public | BindingFlags.Instance);
            if (eventInfo != null && MvxEventHandlers.CanHandle(eventInfo))
            {
                return new MvxEventHandlerEventInfoTargetBinding(target, eventInfo);
            }
            return null;
        }

        /// <summary>
        /// The public property of the name declared nearest to the type (a property hidden with
        /// 'new' is not taken for the one hiding it).
        /// </summary>
        public static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);
        }
    }

    /// <summary>
    /// Makes the binding for one name on views of type TTarget (and types derived from it).
    /// </summary>
    public class MvxCustomBindingFactory<TTarget> : IMvxPluginTargetBindingFactory
        where TTarget : class
    {
        private readonly string _targetFakePropertyName;
        private readonly Func<TTarget, IMvxTargetBinding> _targetBindingCreator;

        public MvxCustomBindingFactory(string targetFakePropertyName, Func<TTarget, IMvxTargetBinding> targetBindingCreator)
        {
            _targetFakePropertyName = targetFakePropertyName;
            _targetBindingCreator = targetBindingCreator;
        }

        public IEnumerable<MvxTypeAndNamePair> SupportedTypes
        {
            get { yield return new MvxTypeAndNamePair(typeof(TTarget), _targetFakePropertyName); }
        }

        public IMvxTargetBinding CreateBinding(object target, string targetName)
        {
            return target is TTarget typed ? _targetBindingCreator(typed) : null;
        }
    }
}
