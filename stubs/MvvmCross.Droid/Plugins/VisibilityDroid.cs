// Stand-in for MvvmCross 5.1 Visibility plugin, Android part (not served): visibility as view states.
using Android.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Plugins.Visibility.Droid
{
    public class MvxDroidVisibility : IMvxNativeVisibility
    {
        public object ToNative(MvxVisibility visibility)
        {
            return visibility == MvxVisibility.Visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }

    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.RegisterSingleton<IMvxNativeVisibility>(new MvxDroidVisibility());
        }
    }
}
