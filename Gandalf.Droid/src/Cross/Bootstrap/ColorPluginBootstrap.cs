/*
 * Has MvvmCross load the Color plugin during setup; adds no members.
 */
using MvvmCross.Platform.Plugins;

namespace Gandalf.Droid.Cross.Bootstrap
{
    public class ColorPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Color.PluginLoader>
    {
    }
}
