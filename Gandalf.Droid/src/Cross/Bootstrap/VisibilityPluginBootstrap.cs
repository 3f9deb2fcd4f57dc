/*
 * Has MvvmCross load the Visibility plugin during setup; adds no members.
 */
using MvvmCross.Platform.Plugins;

namespace Gandalf.Droid.Cross.Bootstrap
{
    public class VisibilityPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Visibility.PluginLoader>
    {
    }
}
