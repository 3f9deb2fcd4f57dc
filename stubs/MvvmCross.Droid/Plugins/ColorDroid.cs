// Stand-in for MvvmCross 5.1 Color plugin, Android part (not served): color bindings of views.
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Droid.Target;
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Plugins.Color.Droid
{
    /// <summary>
    /// "BackgroundColor" of a view and "TextColor" of a text view, from an Android color.
    /// </summary>
    public class Plugin : IMvxPlugin
    {
        /// <summary>
        /// Load here only registers the two color bindings, while the MvvmCross Color plugin's Load
        /// also registers its Android IMvxNativeColor singleton.
        /// </summary>
        public void Load()
        {
            Mvx.CallbackWhenRegistered<IMvxTargetBindingFactoryRegistry>(registry =>
            {
                registry.RegisterFactory(new MvxCustomBindingFactory<View>("BackgroundColor",
                    view => new MvxColorBinding(view, (v, color) => v.SetBackgroundColor(color))));
                registry.RegisterFactory(new MvxCustomBindingFactory<TextView>("TextColor",
                    view => new MvxColorBinding(view, (v, color) => ((TextView)v).SetTextColor(color))));
            });
        }
    }

    public class MvxColorBinding : MvxAndroidTargetBinding
    {
        private readonly Action<View, Android.Graphics.Color> _apply;

        public MvxColorBinding(View target, Action<View, Android.Graphics.Color> apply)
            : base(target)
        {
            _apply = apply;
        }

        public override Type TargetType => typeof(Android.Graphics.Color);

        protected override void SetValueImpl(object target, object value)
        {
            _apply((View)target, (Android.Graphics.Color)value);
        }
    }
}
