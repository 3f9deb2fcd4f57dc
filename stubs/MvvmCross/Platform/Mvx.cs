// Stand-in for MvvmCross 5.1 (not served): the static Mvx entry to the IoC container and trace.
using System;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        private static MvxSimpleIoCContainer Ioc => MvxSimpleIoCContainer.Instance;

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            Ioc.RegisterSingleton(typeof(TInterface), instance);
        }

        public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Ioc.RegisterSingleton(typeof(TInterface), () => constructor());
        }

        public static void RegisterSingleton(Type type, object instance)
        {
            Ioc.RegisterSingleton(type, instance);
        }

        public static void RegisterSingleton(Type type, Func<object> constructor)
        {
            Ioc.RegisterSingleton(type, constructor);
        }

        public static void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Ioc.RegisterSingleton(typeof(TInterface), () => constructor());
        }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            Ioc.RegisterSingleton(typeof(TInterface), () => Ioc.IoCConstruct(typeof(TType)));
        }

        /// <summary>
        /// Constructs the object now, so its constructor dependencies must already be registered.
        /// </summary>
        public static void ConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            Ioc.RegisterSingleton(typeof(TInterface), Ioc.IoCConstruct(typeof(TType)));
        }

        public static void RegisterType<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            Ioc.RegisterType(typeof(TInterface), typeof(TType));
        }

        public static void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Ioc.RegisterType(typeof(TInterface), () => constructor());
        }

        public static void RegisterType(Type type, Type implementation)
        {
            Ioc.RegisterType(type, implementation);
        }

        public static bool CanResolve<T>() where T : class
        {
            return Ioc.CanResolve(typeof(T));
        }

        public static T Resolve<T>() where T : class
        {
            return (T)Ioc.Resolve(typeof(T));
        }

        public static bool TryResolve<T>(out T resolved) where T : class
        {
            var found = Ioc.TryResolve(typeof(T), out var item);
            resolved = item as T;
            return found;
        }

        public static T GetSingleton<T>() where T : class
        {
            return (T)Ioc.GetSingleton(typeof(T));
        }

        public static T IocConstruct<T>() where T : class
        {
            return (T)Ioc.IoCConstruct(typeof(T));
        }

        public static object IocConstruct(Type type)
        {
            return Ioc.IoCConstruct(type);
        }

        public static void CallbackWhenRegistered<T>(Action<T> action) where T : class
        {
            Ioc.CallbackWhenRegistered(typeof(T), () => action(Resolve<T>()));
        }

        public static void Trace(MvxTraceLevel level, string message, params object[] args)
        {
            MvxTrace.Trace(level, message, args);
        }
    }
}
