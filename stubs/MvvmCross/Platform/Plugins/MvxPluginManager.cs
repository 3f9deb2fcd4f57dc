// Stand-in for MvvmCross 5.1 (not served): plugins and the bootstrap actions that load them.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Platform.Plugins
{
    public interface IMvxPluginLoader
    {
        void EnsureLoaded();
    }

    /// <summary>
    /// A plugin's part for one platform.
    /// </summary>
    public interface IMvxPlugin
    {
        void Load();
    }

    public interface IMvxPluginManager
    {
        void EnsurePluginLoaded<TLoader>() where TLoader : IMvxPluginLoader, new();

        void EnsurePlatformAdaptionLoaded<TLoader>() where TLoader : IMvxPluginLoader;
    }

    /// <summary>
    /// Loads each plugin once. A plugin's platform part is the class named Plugin in the
    /// namespace of the plugin's loader followed by the platform's name
    /// (MvvmCross.Plugins.Color.Droid.Plugin), found among the loaded assemblies.
    /// </summary>
    public class MvxPluginManager : IMvxPluginManager
    {
        private readonly string _platformName;
        private readonly HashSet<Type> _loaded = new HashSet<Type>();

        public MvxPluginManager(string platformName)
        {
            _platformName = platformName;
        }

        public void EnsurePluginLoaded<TLoader>() where TLoader : IMvxPluginLoader, new()
        {
            lock (_loaded)
            {
                if (!_loaded.Add(typeof(TLoader)))
                {
                    return;
                }
            }
            new TLoader().EnsureLoaded();
        }

        public void EnsurePlatformAdaptionLoaded<TLoader>() where TLoader : IMvxPluginLoader
        {
            var name = typeof(TLoader).Namespace + "." + _platformName + ".Plugin";
            var pluginType = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(name)).FirstOrDefault(t => t != null && typeof(IMvxPlugin).IsAssignableFrom(t));
            if (pluginType == null)
            {
                MvxTrace.Warning("No {0} part of plugin {1}", _platformName, typeof(TLoader).Namespace);
                return;
            }
            ((IMvxPlugin)Activator.CreateInstance(pluginType)).Load();
        }
    }

    public interface IMvxBootstrapAction
    {
        void Run();
    }

    /// <summary>
    /// A setup runs every bootstrap action class of the app: this one loads the plugin.
    /// </summary>
    public class MvxPluginBootstrapAction<TPluginLoader> : IMvxBootstrapAction
        where TPluginLoader : IMvxPluginLoader, new()
    {
        public virtual void Run()
        {
            Mvx.Resolve<IMvxPluginManager>().EnsurePluginLoaded<TPluginLoader>();
        }
    }
}
