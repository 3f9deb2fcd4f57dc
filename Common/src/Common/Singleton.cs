using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// The process-wide registry of managers: each type gets a factory, and the instance it builds
    /// is created once and handed to every caller.
    /// </summary>
    public static class Singleton
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<Type, IManagerFactory> Factories = new Dictionary<Type, IManagerFactory>();
        private static readonly Dictionary<Type, Task<object>> Instances = new Dictionary<Type, Task<object>>();

        /// <summary>
        /// The types registered so far, in no particular order.
        /// </summary>
        public static IEnumerable<Type> ManagerTypesInstalled
        {
            get
            {
                lock (Sync)
                {
                    return Factories.Keys.Union(Instances.Keys).ToList();
                }
            }
        }

        /// <summary>
        /// Registers the factory for T; an instance already built for T is dropped.
        /// </summary>
        public static void Set<T>(IManagerFactory factory) => Set(typeof(T), factory);

        public static void Set(Type type, IManagerFactory factory)
        {
            lock (Sync)
            {
                Factories[type] = factory ?? throw new ArgumentNullException(nameof(factory));
                Instances.Remove(type);
            }
        }

        /// <summary>
        /// Registers a ready instance for T.
        /// </summary>
        public static void SetSingleton<T>(T instance)
        {
            lock (Sync)
            {
                Factories.Remove(typeof(T));
                Instances[typeof(T)] = Task.FromResult<object>(instance);
            }
        }

        /// <summary>
        /// The instance for T, blocking until it is built; default when nothing is registered.
        /// </summary>
        public static T GetSingleton<T>()
        {
            lock (Sync)
            {
                if (!Factories.ContainsKey(typeof(T)) && !Instances.ContainsKey(typeof(T)))
                {
                    return default(T);
                }
            }
            return (T)Get(typeof(T)).Result;
        }

        public static async Task<T> Get<T>() => (T)await Get(typeof(T));

        /// <summary>
        /// Builds the instance on the first call (after its dependencies; an <see cref="IManager"/> is
        /// then told the system is ready) and returns the same one afterwards. An unregistered type throws <see cref="InvalidOperationException"/>.
        /// </summary>
        public static Task<object> Get(Type type)
        {
            lock (Sync)
            {
                if (Instances.TryGetValue(type, out var instance))
                {
                    return instance;
                }
                if (!Factories.TryGetValue(type, out var factory))
                {
                    throw new InvalidOperationException("No manager registered for " + type.FullName);
                }
                instance = Create(factory);
                Instances[type] = instance;
                return instance;
            }
        }

        private static async Task<object> Create(IManagerFactory factory)
        {
            foreach (var dependency in factory.Dependencies ?? new List<Type>())
            {
                await Get(dependency);
            }
            var instance = await factory.CreateInstance();
            (instance as IManager)?.OnManagerSystemReady();
            return instance;
        }

        /// <summary>
        /// Creates every manager whose mode does not wait for its first Get.
        /// </summary>
        public static Task StartUp()
        {
            List<Type> eager;
            lock (Sync)
            {
                eager = Factories.Where(f => f.Value.InitializationMode >= ManagerInitializationMode.Eager)
                    .Select(f => f.Key).ToList();
            }
            return Task.WhenAll(eager.Select(Get));
        }
    }
}
