// Stand-in for MvvmCross 5.1 (not served): the property injector an app may keep from the linker.
namespace MvvmCross.Platform.IoC
{
    /// <summary>
    /// Only made by the app's linker hints; the stand-in's container injects no properties.
    /// </summary>
    public class MvxPropertyInjector
    {
    }
}
