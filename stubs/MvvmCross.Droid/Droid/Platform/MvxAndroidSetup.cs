// Stand-in for MvvmCross 5.1 (not served): the Android setup an app derives its Setup from.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Droid;
using MvvmCross.Core.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Droid.Platform
{
    /// <summary>
    /// Adds to the start-up sequence: the top activity and the fragment view model cache as
    /// platform services; a presenter (CreateViewPresenter, registered as
    /// IMvxAndroidViewPresenter and IMvxViewPresenter) behind the view dispatcher; and, as the
    /// last chance, the binding layer: the builder's registrations, then the setup's own target
    /// factories and binding names, and the value converters of the setup's and the app's
    /// assemblies.
    /// </summary>
    public abstract class MvxAndroidSetup : MvxSetup
    {
        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        protected Context ApplicationContext { get; }

        protected virtual IEnumerable<Assembly> AndroidViewAssemblies => GetViewAssemblies();

        protected override void InitializePlatformServices()
        {
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(MvxAndroidLifetimeMonitor.Instance);
            Mvx.RegisterSingleton<IMvxMultipleViewModelCache>(new MvxMultipleViewModelCache());
        }

        protected override IMvxPluginManager CreatePluginManager() => new MvxPluginManager("Droid");

        protected override IMvxViewDispatcher CreateViewDispatcher()
        {
            return new MvxAndroidViewDispatcher(CreateViewPresenter());
        }

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter()
        {
            var presenter = new MvxAndroidViewPresenter(AndroidViewAssemblies);
            Mvx.RegisterSingleton<IMvxAndroidViewPresenter>(presenter);
            return presenter;
        }

        protected override void InitializeLastChance()
        {
            if (Mvx.TryResolve(out IMvxAndroidViewPresenter presenter))
            {
                Mvx.RegisterSingleton<IMvxViewPresenter>(presenter);
            }
            CreateBindingBuilder().DoRegistration();
            FillTargetFactories(Mvx.Resolve<IMvxTargetBindingFactoryRegistry>());
            FillBindingNames(Mvx.Resolve<IMvxBindingNameRegistry>());
            var converters = Mvx.Resolve<IMvxValueConverterRegistry>();
            var assemblies = GetViewAssemblies().ToList();
            assemblies.Add(Mvx.Resolve<IMvxApplication>().GetType().Assembly);
            foreach (var assembly in assemblies.Distinct())
            {
                converters.Fill(assembly);
            }
            base.InitializeLastChance();
        }

        protected virtual MvxBindingBuilder CreateBindingBuilder() => new MvxAndroidBindingBuilder();

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }

        protected virtual void FillBindingNames(IMvxBindingNameRegistry registry)
        {
        }
    }

    /// <summary>
    /// Hands view requests and presentation changes to the presenter on the main thread.
    /// </summary>
    public class MvxAndroidViewDispatcher : MvxAndroidMainThreadDispatcher, IMvxViewDispatcher
    {
        private readonly IMvxAndroidViewPresenter _presenter;

        public MvxAndroidViewDispatcher(IMvxAndroidViewPresenter presenter)
        {
            _presenter = presenter;
        }

        public bool ShowViewModel(MvxViewModelRequest request) => RequestMainThreadAction(() => _presenter.Show(request));

        public bool ChangePresentation(MvxPresentationHint hint) => RequestMainThreadAction(() => _presenter.ChangePresentation(hint));
    }
}
