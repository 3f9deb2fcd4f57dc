// Stand-in for MvvmCross 5.1 (not served): the IoC container behind the static Mvx class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform.Exceptions;

namespace MvvmCross.Platform.IoC
{
    /// <summary>
    /// Maps a requested type to a way of making it: a new object per resolve (RegisterType), one
    /// object made at once or on first resolve (singletons), or an open generic type definition
    /// closed with the requested type arguments. Constructor parameters are resolved from the
    /// container.
    /// </summary>
    public class MvxSimpleIoCContainer
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Resolver> _resolvers = new Dictionary<Type, Resolver>();
        private readonly Dictionary<Type, Type> _openGenerics = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, List<Action>> _callbacks = new Dictionary<Type, List<Action>>();

        public static MvxSimpleIoCContainer Instance { get; private set; } = new MvxSimpleIoCContainer();

        /// <summary>
        /// Starts over with an empty container, as a setup does before it registers anything.
        /// </summary>
        public static MvxSimpleIoCContainer Initialize()
        {
            Instance = new MvxSimpleIoCContainer();
            return Instance;
        }

        public void RegisterSingleton(Type type, object instance)
        {
            Register(type, new Resolver(() => instance, true));
        }

        /// <summary>
        /// The factory runs on the first resolve; every later resolve returns that object.
        /// </summary>
        public void RegisterSingleton(Type type, Func<object> factory)
        {
            var gate = new object();
            var made = false;
            object instance = null;
            Register(type, new Resolver(() =>
            {
                // A factory that throws is tried again on the next resolve.
                lock (gate)
                {
                    if (!made)
                    {
                        instance = factory();
                        made = true;
                    }
                    return instance;
                }
            }, true));
        }

        public void RegisterType(Type type, Func<object> factory)
        {
            Register(type, new Resolver(factory, false));
        }

        /// <summary>
        /// A generic type definition (typeof(ILogger&lt;&gt;)) maps to a generic type definition
        /// of the same arity; any other type maps to a type constructed anew per resolve.
        /// </summary>
        public void RegisterType(Type type, Type implementation)
        {
            if (type.IsGenericTypeDefinition)
            {
                lock (_lock)
                {
                    _openGenerics[type] = implementation;
                }
                return;
            }
            Register(type, new Resolver(() => IoCConstruct(implementation), false));
        }

        public bool CanResolve(Type type)
        {
            return FindResolver(type) != null;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            var resolver = FindResolver(type);
            resolved = resolver?.Resolve();
            return resolver != null;
        }

        public object Resolve(Type type)
        {
            var resolver = FindResolver(type);
            if (resolver == null)
            {
                throw new MvxException("Failed to resolve type {0}", type.FullName);
            }
            return resolver.Resolve();
        }

        /// <summary>
        /// Only a type registered as a singleton is returned.
        /// </summary>
        public object GetSingleton(Type type)
        {
            var resolver = FindResolver(type);
            if (resolver == null || !resolver.IsSingleton)
            {
                throw new MvxException("No singleton registered for type {0}", type.FullName);
            }
            return resolver.Resolve();
        }

        /// <summary>
        /// Uses the public constructor with the most parameters whose parameters can all be
        /// resolved (or have default values).
        /// </summary>
        public object IoCConstruct(Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public)
                .OrderByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                if (parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                {
                    var arguments = parameters
                        .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                        .ToArray();
                    try
                    {
                        return constructor.Invoke(arguments);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw new MvxException(e.InnerException, "Failed to construct {0}", type.FullName);
                    }
                }
            }
            throw new MvxException("Failed to construct {0}: no public constructor whose parameters can all be resolved",
                type.FullName);
        }

        /// <summary>
        /// Runs the action now if the type can be resolved, else once it is registered.
        /// </summary>
        public void CallbackWhenRegistered(Type type, Action action)
        {
            lock (_lock)
            {
                if (!_resolvers.ContainsKey(type))
                {
                    if (!_callbacks.TryGetValue(type, out var waiting))
                    {
                        _callbacks[type] = waiting = new List<Action>();
                    }
                    waiting.Add(action);
                    return;
                }
            }
            action();
        }

        private void Register(Type type, Resolver resolver)
        {
            List<Action> waiting;
            lock (_lock)
            {
                _resolvers[type] = resolver;
                if (_callbacks.TryGetValue(type, out waiting))
                {
                    _callbacks.Remove(type);
                }
            }
            waiting?.ForEach(action => action());
        }

        private Resolver FindResolver(Type type)
        {
            lock (_lock)
            {
                if (_resolvers.TryGetValue(type, out var resolver))
                {
                    return resolver;
                }
                if (type.IsGenericType && _openGenerics.TryGetValue(type.GetGenericTypeDefinition(), out var open))
                {
                    var closed = open.MakeGenericType(type.GetGenericArguments());
                    return new Resolver(() => IoCConstruct(closed), false);
                }
                return null;
            }
        }

        private sealed class Resolver
        {
            private readonly Func<object> _resolve;

            public Resolver(Func<object> resolve, bool isSingleton)
            {
                _resolve = resolve;
                IsSingleton = isSingleton;
            }

            public bool IsSingleton { get; }

            public object Resolve() => _resolve();
        }
    }
}
