/*
 * Declares empty bootstrap actions so that MvvmCross loads its Color and Visibility plugins when
 * the app starts.
 */
using MvvmCross.Platform.Plugins;

namespace Bootstrap
{
    public class ColorPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Color.PluginLoader>
    {
    }
    public class VisibilityPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Visibility.PluginLoader>
    {
    }
}
