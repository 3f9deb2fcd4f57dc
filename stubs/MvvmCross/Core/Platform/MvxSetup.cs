// Stand-in for MvvmCross 5.1 (not served): the start-up sequence a platform's setup runs once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Messenger;

namespace MvvmCross.Core.Platform
{
    /// <summary>
    /// Primary: a new container, the first chance, the debug trace, the platform's services.
    /// Secondary: the core services (view model loader, navigation serializer and service,
    /// messenger), the plugin manager and every bootstrap action of the view assemblies, the app
    /// (made by CreateApp, registered, initialized), the views found in the view assemblies, the
    /// view dispatcher (also the main-thread dispatcher), the last chance.
    /// </summary>
    public abstract class MvxSetup
    {
        public virtual void Initialize()
        {
            InitializePrimary();
            InitializeSecondary();
        }

        public virtual void InitializePrimary()
        {
            MvxSimpleIoCContainer.Initialize();
            InitializeFirstChance();
            var trace = CreateDebugTrace();
            if (trace != null)
            {
                Mvx.RegisterSingleton<IMvxTrace>(trace);
            }
            InitializePlatformServices();
        }

        public virtual void InitializeSecondary()
        {
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            Mvx.RegisterSingleton<IMvxNavigationSerializer>(new MvxNavigationSerializer());
            Mvx.LazyConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();
            Mvx.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();

            Mvx.RegisterSingleton<IMvxPluginManager>(CreatePluginManager());
            PerformBootstrapActions();

            var app = CreateApp();
            Mvx.RegisterSingleton<IMvxApplication>(app);
            app.Initialize();

            var views = new MvxViewsContainer();
            views.AddAll(GetViewAssemblies());
            Mvx.RegisterSingleton<IMvxViewsContainer>(views);

            var dispatcher = CreateViewDispatcher();
            Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);

            InitializeLastChance();
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual IMvxTrace CreateDebugTrace() => null;

        protected virtual void InitializePlatformServices()
        {
        }

        protected abstract IMvxApplication CreateApp();

        protected abstract IMvxViewDispatcher CreateViewDispatcher();

        protected abstract IMvxPluginManager CreatePluginManager();

        protected virtual void InitializeLastChance()
        {
        }

        /// <summary>
        /// Where views (and bootstrap actions) are looked for: the setup's own assembly.
        /// </summary>
        protected virtual IEnumerable<Assembly> GetViewAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        private void PerformBootstrapActions()
        {
            var actions = GetViewAssemblies().SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(IMvxBootstrapAction).IsAssignableFrom(t)
                            && t.GetConstructor(Type.EmptyTypes) != null);
            foreach (var action in actions)
            {
                ((IMvxBootstrapAction)Activator.CreateInstance(action)).Run();
            }
        }
    }
}
