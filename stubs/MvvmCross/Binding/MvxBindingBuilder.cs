// Stand-in for MvvmCross 5.1 (not served): registers the binding layer's services.
using MvvmCross.Binding.Binders;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;

namespace MvvmCross.Binding
{
    /// <summary>
    /// DoRegistration puts the target binding factories, default binding names, auto converters
    /// and named converters in the container; a platform's builder fills them with its own.
    /// </summary>
    public class MvxBindingBuilder
    {
        public virtual void DoRegistration()
        {
            var targetFactories = new MvxTargetBindingFactoryRegistry();
            Mvx.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(targetFactories);
            Mvx.RegisterSingleton<IMvxTargetBindingFactory>(targetFactories);
            FillTargetFactories(targetFactories);

            var names = new MvxBindingNameRegistry();
            Mvx.RegisterSingleton<IMvxBindingNameRegistry>(names);
            Mvx.RegisterSingleton<IMvxBindingNameLookup>(names);
            FillDefaultBindingNames(names);

            var autoConverters = new MvxAutoValueConverters();
            Mvx.RegisterSingleton<IMvxAutoValueConverters>(autoConverters);
            FillAutoValueConverters(autoConverters);

            var converters = new MvxValueConverterRegistry();
            Mvx.RegisterSingleton<IMvxValueConverterRegistry>(converters);
            Mvx.RegisterSingleton<IMvxValueConverterLookup>(converters);
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }

        protected virtual void FillDefaultBindingNames(IMvxBindingNameRegistry registry)
        {
        }

        protected virtual void FillAutoValueConverters(IMvxAutoValueConverters autoValueConverters)
        {
        }
    }
}
