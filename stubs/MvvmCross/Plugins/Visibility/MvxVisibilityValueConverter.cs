// Stand-in for MvvmCross 5.1 Visibility plugin (not served): shows or hides a view from a value.
using System;
using System.Globalization;
using MvvmCross.Binding.ExtensionMethods;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Plugins.Visibility
{
    public enum MvxVisibility
    {
        Visible,
        Collapsed,
    }

    /// <summary>
    /// The platform's own visibility value for an MvxVisibility.
    /// </summary>
    public interface IMvxNativeVisibility
    {
        object ToNative(MvxVisibility visibility);
    }

    /// <summary>
    /// A true value (see ConvertToBoolean) is Visible, any other Collapsed, given in the
    /// platform's form when its plugin part is loaded.
    /// </summary>
    public class MvxVisibilityValueConverter : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ToNative(IsVisible(value) ? MvxVisibility.Visible : MvxVisibility.Collapsed);
        }

        protected virtual bool IsVisible(object value) => value.ConvertToBoolean();

        private static object ToNative(MvxVisibility visibility)
        {
            return Mvx.TryResolve(out IMvxNativeVisibility native) ? native.ToNative(visibility) : visibility;
        }
    }

    public class MvxInvertedVisibilityValueConverter : MvxVisibilityValueConverter
    {
        protected override bool IsVisible(object value) => !base.IsVisible(value);
    }

    /// <summary>
    /// Names the converters "Visibility" and "InvertedVisibility" and loads the platform part.
    /// </summary>
    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded()
        {
            Mvx.CallbackWhenRegistered<IMvxValueConverterRegistry>(registry =>
            {
                registry.AddOrOverwrite("Visibility", new MvxVisibilityValueConverter());
                registry.AddOrOverwrite("InvertedVisibility", new MvxInvertedVisibilityValueConverter());
            });
            Mvx.Resolve<IMvxPluginManager>().EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
