/*
 * Configures MvvmCross for the Android app: it creates the shared App, installs custom binding
 * targets and a default binding name, supplies the view presenter and dispatcher, and fills both
 * the MvvmCross container and a separate Singleton registry with Android implementations of
 * cross-platform services. InitializeLastChance runs last in the MvvmCross setup sequence,
 * registering the AI assistant manager and the view-model cache. Lambda registrations are built on
 * first resolve, instance registrations are built during setup, and RegisterType registrations
 * yield a new object per resolve.
 */
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Support.V7.Widget;
using Gandalf.Classes;
using Gandalf.Cross.Logging;
using Gandalf.Droid.Areas.Personal.Learning;
using Gandalf.Droid.Cross;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Features.WhatsNew.Data.Implementations;
using Gandalf.Managers;
using Gandalf.Managers.AIAssistantManager;
using Gandalf.Managers.CallManager;
using Gandalf.Managers.LoggingManager;
using Gandalf.Managers.NotificationPermission;
using Gandalf.Managers.OpenUrlManager;
using Gandalf.Managers.VoipManager;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.EntryFlow;
using Microsoft.Extensions.Logging;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using System;
using System.IO;
using System.Resources;
using Common;
using Gandalf.Managers.VoipManager;
using Gandalf.Location;
using BLE.Droid;
using BLE;
using Common.ErrorHandling;
using Persistence;
using Persistence.Droid;
using Gandalf.Droid.Platform;
using Gandalf.Droid.Platform.Notifications;
using Gandalf.Droid.Areas.EntryFlow;
using Gandalf.Droid.Areas.Personal.ROS;
using Gandalf.Droid.Platform.Location;
using Gandalf.Droid.Platform.VoIP;
using Gandalf.Droid.Platform.Cloud;
using Gandalf.Droid.Platform.DataAccess;
using Gandalf.Favorites;
using Gandalf.Droid.Platform.DirectStreaming;
using Gandalf.Features.WhatsNew.Data;
using Gandalf.Features.WhatsNew.Data.Implementations;
using Resources.Droid;
using Gandalf.Droid.Platform.AppState;
using Plugin.Permissions;
using Gandalf.Droid.Platform.Language;
using Gandalf.Droid.Platform.Logging;
using Gandalf.Helpers;
using Gandalf.Droid.Platform.Call;
using Plugin.Geofence;
using Plugin.Geofence.Abstractions;
using Gandalf.Droid.Platform.Permissions;
using Gandalf.Droid.Platform.LocalNotification;
using Gandalf.Droid.Platform.OpenUrl;
using Model.Consent;
using Model.Managers;
using Gandalf.Consent;
using Model;
using Model.MobileDevice;
using Xamarin.Essentials;

namespace Gandalf.Droid
{
    public class Setup : MvxAndroidSetup
    {
        public Setup(Context applicationContext) : base(applicationContext) { }

        protected override IMvxApplication CreateApp()
        {
            // The first argument reports whether the build fingerprint looks like physical
            // hardware, as decided by IsRunningOnDevice.
            return new App(IsRunningOnDevice(), true);
        }

        protected override IMvxTrace CreateDebugTrace()
        {
            return new MvxLogger();
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            // The base call registers the standard MvvmCross targets first; each custom factory
            // then binds a named property such as Tint on the given view type, so layouts can bind
            // to that name.
            base.FillTargetFactories(registry);
            registry.RegisterFactory(new MvxCustomBindingFactory<ImageView>("Tint", (imageView) => new ImageTintBinding(imageView)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("DrawableTint", (view) => new DrawableTintBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<ImageView>("ImageSrc", (imageView) => new ImageSrcBinding(imageView)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("GNVisible", (view) => new GNVisibleTargetBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<VideoViewTexture>("VideoViewTextureSrc", (view) => new VideoViewTextureSrcBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<CardView>("CardBackgroundColor", (view) => new CardBackGroundColorBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<TextView>("FontStyle", (view) => new FontStyleBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("TestIdentifier", (view) => new UITestIDBinding(view)));
        }

        protected override void FillBindingNames(IMvxBindingNameRegistry registry)
        {
            base.FillBindingNames(registry);
            // Makes DataContext the default target for binding-context owners, so a binding that
            // names no target property binds there.
            registry.AddOrOverwrite(typeof(IMvxBindingContextOwner), "DataContext");
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            var presenter = new DroidPresenter(AndroidViewAssemblies);
            // The same presenter instance is registered under both interfaces, so code resolving
            // either one gets the same object.
            Mvx.RegisterSingleton<IMvxAndroidViewPresenter>(presenter);
            Mvx.RegisterSingleton<IGNPresenter>(presenter);
            return presenter;
        }

        protected override IMvxViewDispatcher CreateViewDispatcher()
        {
            // CreateViewPresenter builds and registers a new presenter on each call; the
            // dispatcher wraps the one created here.
            return new DroidViewDispatcher(CreateViewPresenter());
        }


        protected override MvxBindingBuilder CreateBindingBuilder()
        {
            return new GandalfBindingBuilder();
        }

        protected override void InitializePlatformServices()
        {
            base.InitializePlatformServices();
            // Built eagerly here; IAppState then resolves lazily to that same instance, so both
            // interfaces share one app-state object.
            Mvx.ConstructAndRegisterSingleton<IAppStateManager, AppStateDroidManager>();
            Mvx.LazyConstructAndRegisterSingleton<IAppState>(() => Mvx.GetSingleton<IAppStateManager>());
            Mvx.LazyConstructAndRegisterSingleton<IWhatsNewRepository>(() => Mvx.IocConstruct<DroidWhatsNewRepository>());

            // The string resource manager goes into both the Singleton registry and the MvvmCross
            // container, so code using either lookup gets it.
            Singleton.SetSingleton<ResourceManager>(StringsOS.ResourceManager);
            Mvx.RegisterSingleton<ResourceManager>(StringsOS.ResourceManager);

            // From here, lambda registrations defer construction until first resolve, while
            // IocConstruct fills constructor parameters from the container at the moment it runs.
            Mvx.RegisterSingleton<IAppInfo>(() => new DroidAppInfo(ApplicationContext));
            Mvx.RegisterSingleton<ILoggingManager>(() => PlatformSingletons.LoggingManager);
            Mvx.RegisterSingleton<IFileSystemAdapter>(() => Mvx.IocConstruct<FileSystemAdapter>());
            Mvx.RegisterSingleton<INotificationPermissionManager>(() => Mvx.IocConstruct<DroidNotificationPermissionManager>());
            Mvx.RegisterSingleton<INotificationCreationManager>(() => Mvx.IocConstruct<DroidNotificationCreationManager>());
            Mvx.RegisterSingleton<ILocationManager>(() => Mvx.IocConstruct<DroidLocationManager>());
            Mvx.RegisterSingleton<IEntryFlowInterface>(() => new EntryFlowAppLauncher(ApplicationContext));
            Mvx.RegisterSingleton<INetworkMonitor>(() => new DroidNetworkMonitor(ApplicationContext));
            Mvx.RegisterSingleton<IDeviceBondedHandler>(() => new DeviceBondedHandler(ApplicationContext));
            Mvx.RegisterSingleton<IOpenUrlManager>(() => new Platform.OpenUrl.DroidOpenUrlManager());
            Mvx.RegisterSingleton<HomeNotificationData>(new HomeNotificationData());
            // Passed as an instance, so the call manager is created during setup rather than on
            // first use.
            Mvx.RegisterSingleton<ICallManager>(new DroidCallManager(ApplicationContext));
            Mvx.RegisterSingleton<IWebRTCFactory>(() => Mvx.IocConstruct<OpenTokDroidFactory>());
            Mvx.RegisterSingleton<IPermissionManager>(() => new DroidPermissionManager(ApplicationContext));
            Mvx.RegisterSingleton<ICrossPlatformPermissions>(() => Mvx.IocConstruct<CrossPlatformDroidPermissions>());
            Mvx.RegisterSingleton<IVoipManager>(() => Mvx.IocConstruct<DroidVoipCallManager>());
            // RegisterType gives each resolve a new tester, unlike the singletons around it.
            Mvx.RegisterType<IVoipTester>(() => Mvx.IocConstruct<DroidVoipTester>());
            Mvx.RegisterType<IVoipAudioManager>(() => Mvx.IocConstruct<DroidVoipAudioManager>());
            Mvx.RegisterType<IDeviceInfoManager>(() => Mvx.IocConstruct<DroidDeviceInfoManager>());
            Mvx.RegisterSingleton<ILocalNotification>(Mvx.IocConstruct<DroidLocalNotification>);
            Mvx.RegisterSingleton<UITestSignalManager>(() => new UITestSignalManager());
            Mvx.RegisterType<IOpenUrlService>(() => Mvx.IocConstruct<DroidOpenUrlService>());
            Mvx.RegisterSingleton<ITouchSound>(() => new DroidTouchSound(ApplicationContext));
            Mvx.RegisterSingleton<IDirectStreamingManager>(Mvx.IocConstruct<DroidDirectStreamingManager>);
            // IocConstruct runs now, so every constructor dependency of the prep manager must
            // already be registered at this point.
            Mvx.RegisterSingleton<IDroidVoipCallingPrepManager>(Mvx.IocConstruct<DroidVoipCallingPrepManager>());
            Mvx.RegisterSingleton<IRosNotificationChecker>(() => Mvx.IocConstruct<DroidRosNotificationChecker>());

            // These entries go to the separate Singleton registry; the lambdas are handed to
            // LazySingletonFactory instead of being run at this line.
            Singleton.Set<IMobileDeviceCapabilities>(new LazySingletonFactory(() => new MobileDeviceManager(Xamarin.Essentials.DeviceInfo.Manufacturer)));
            Singleton.Set<IBLEManager>(new BLEDroidManagerFactory(ApplicationContext));
            Singleton.Set<LogManager>(new LazySingletonFactory(() => new LogManager(null)));
            Singleton.Set<IConsentManager>(new LazySingletonFactory(() => Mvx.IocConstruct<ConsentManager>()));
            Singleton.Set<IPairingProvider>(new LazySingletonFactory(() => Mvx.IocConstruct<DroidPairingProvider>()));
            // INetworkMonitor is also registered in the MvvmCross container above with its own
            // factory, so the two registries can hold different instances.
            Singleton.Set<INetworkMonitor>(new LazySingletonFactory(() => new DroidNetworkMonitor(ApplicationContext)));

            
            Singleton.Set<IFileSystemAdapter>(new LazySingletonFactory(() => Mvx.IocConstruct<FileSystemAdapter>()));
            // Where the favorites database lives; the favorites data access asks for it.
            Singleton.Set<ISqlitePath>(new LazySingletonFactory(() => new DataAccessPaths()));

            // Plugin.Geofence
            CrossGeofence.Initialize<CrossGeofenceListener>(GeofencePriority.BalancedPower, 50f, true, false);

            // Open generic mapping: each ILogger<T> request gets an NLogMicrosoftLogger<T> for the
            // same T, while the logger factory is one lazily built shared instance.
            Mvx.RegisterType(typeof(ILogger<>), typeof(NLogMicrosoftLogger<>));
            Mvx.LazyConstructAndRegisterSingleton<ILoggerFactory, NLogMicrosoftLoggerFactory>();

            // The tracer is a no-op implementation, created and initialized once on first request.
            Singleton.Set<CyveZo.App.Tracing.ITracer>(new LazySingletonFactory(() =>
            {
                CyveZo.App.Tracing.ITracer tracer = CyveZo.App.Tracing.NoopTracerFactory.Create();
                tracer.Initialize();
                return tracer;
            }));
        }

        protected void PrepareLogPathDirectory(string path)
        {
            // CreateDirectory does nothing when the directory already exists, so repeated calls
            // leave existing files in place.
            Directory.CreateDirectory(path);

            foreach (string f in Directory.GetFiles(path))
            {
                // Files older than seven days by creation time are deleted, measured in local
                // time: a file created eight days ago goes, one created six days ago stays. Only
                // files directly in the folder are checked, not subfolders.
                if (DateTime.Now.Subtract(File.GetCreationTime(f)) > TimeSpan.FromDays(7))
                    File.Delete(f);
            }
        }

        private string GetTracingLogPath()
        {
            string path = Android.App.Application.Context.FilesDir.AbsolutePath;
            // Builds the tracing folder under the app's files directory and prunes it before
            // returning the path.
            path += "/tracing";
            PrepareLogPathDirectory(path);
            return path;
        }

        protected override void InitializeLastChance()
        {
            base.InitializeLastChance();
            // Runs after platform services are registered, registering AIAssistantManager as the
            // AI assistant implementation.
            AIAssistantFactory.Create(false).RegisterIAIAssistantManager<AIAssistantManager>();

            // Replaces the multiple-view-model cache with GNTmpCache, registered after the base
            // last-chance step.
            Mvx.RegisterSingleton<IMvxMultipleViewModelCache>(new GNTmpCache());
        }

        private bool IsRunningOnDevice()
        {
            if (Build.Fingerprint != null)
            {
                // Emulator builds are recognised by "vbox" or "generic" in the build fingerprint,
                // matched case-sensitively; a null fingerprint counts as a device.
                if (Build.Fingerprint.Contains("vbox") || Build.Fingerprint.Contains("generic"))
                    return false;
            }

            return true;
        }
    }
}
