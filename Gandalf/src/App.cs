/*
 * Sets up the app at startup by filling the MvvmCross container and the separate Singleton
 * registry with managers, caches and services. It also loads the hearing-instrument checker
 * configuration from embedded JSON resources and builds the tracking stack. Initialize does this
 * in a fixed order: it registers the factories, then bridges the Singleton registry into Mvx, then
 * resolves the services that depend on both, and last saves the raw JSON texts through the
 * persistence manager. GetDemoModeProgramName is passed to the hearing model factory as a callback
 * that turns environment ids into localized program names.
 */
using System;
using System.IO;
using System.Reflection;
using CyveZo.App.Diagnostics.AppCenter.Crashes;
using CyveZo.App.Diagnostics.AppCenter.Tracking;
using Model.Managers.Scanning;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.External.Persistence;
using CyveZo.XPlatform.CommonDataFormatAPI;
using Gandalf.Common;
using Gandalf.Helpers;
using Gandalf.ReceiverInEar;
using Gandalf.Services;
using Gandalf.Services.Tracking;
using Model.Configuration;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using Newtonsoft.Json;
using Resources;
using Gandalf.Location;
using Gandalf.Managers.BondManager;
using Gandalf.Managers.CustomBrandManager;
using Gandalf.Managers.HearingSystemManager;
using Gandalf.Managers.LocationPermissionsManager;
using Gandalf.Managers.TermsManager;
using Gandalf.Managers.VoipManager;
using Gandalf.Managers.VolumeManager;
using Gandalf.Utils.MvxJson;
using Gandalf.Favorites;
using Gandalf.CloudEnvironment;
using Gandalf.Classes;
using Plugin.Battery.Abstractions;
using Common;
using Cloud;
using CyveZo.App.CrashReporter;
using CyveZo.App.Tracking.Gandalf;

namespace Gandalf
{
    using H = Resources.Strings;

    /// <summary>
    /// MvvmCross application object whose Initialize override does all registration; the platform
    /// projects pass in the two host flags.
    /// </summary>
    public class App : MvxApplication
    {
        /// <summary>
        /// Passed unchanged to HearingModelFactory in Initialize; the class uses it nowhere else.
        /// </summary>
        private readonly bool _runningInDevice;
        /// <summary>
        /// Also forwarded only to HearingModelFactory, together with the device flag.
        /// </summary>
        private readonly bool _runningOnDroid;
        
        /// <summary>
        /// Only stores the flags, because the factory that needs them is created later, in
        /// Initialize.
        /// </summary>
        public App(bool runningInDevice, bool runningOnDroid)
        {
            _runningInDevice = runningInDevice;
            _runningOnDroid = runningOnDroid;
        }

        // Main executed code on startup!!!
        public override void Initialize()
        {
            // This needs to run before anything else
            base.Initialize();

            //Register some singleton services not yet refactored
            Mvx.LazyConstructAndRegisterSingleton(() => Mvx.IocConstruct<ProgramManager>());
            // Each LazyConstructAndRegisterSingleton here registers a factory, so the concrete
            // type is built on its first resolve and then reused, not at this point.
            Mvx.LazyConstructAndRegisterSingleton<Nudging.NudgingManager>(() => Mvx.IocConstruct<Nudging.NudgingManager>());
            Mvx.LazyConstructAndRegisterSingleton<Nudging.NudgingCache>(() => Mvx.IocConstruct<Nudging.NudgingCache>());
            Mvx.LazyConstructAndRegisterSingleton<ROS.Common.RftCache>(() => Mvx.IocConstruct<ROS.Common.RftCache>());
            Mvx.LazyConstructAndRegisterSingleton<ROS.Common.RsrCache>(() => Mvx.IocConstruct<ROS.Common.RsrCache>());
            Mvx.LazyConstructAndRegisterSingleton<ROS.RSR.RsrRequestCache>(() => Mvx.IocConstruct<ROS.RSR.RsrRequestCache>());
            Mvx.LazyConstructAndRegisterSingleton<ROS.Common.RsrFlowManager>(() => Mvx.IocConstruct<ROS.Common.RsrFlowManager>());
            Mvx.LazyConstructAndRegisterSingleton<ROS.RfxFlowManager>(() => Mvx.IocConstruct<ROS.RfxFlowManager>());
            Mvx.LazyConstructAndRegisterSingleton<Gandalf.ViewModels.Nudging.NudgingStateManager>(() => Mvx.IocConstruct<Gandalf.ViewModels.Nudging.NudgingStateManager>());

            Mvx.LazyConstructAndRegisterSingleton<ViewModels.EntryFlow.Elements.BlePairingCache>(() => Mvx.IocConstruct<ViewModels.EntryFlow.Elements.BlePairingCache>());
            Mvx.LazyConstructAndRegisterSingleton<Gandalf.ViewModels.DialogViewModelStateManager>(() => Mvx.IocConstruct<Gandalf.ViewModels.DialogViewModelStateManager>());
            Mvx.LazyConstructAndRegisterSingleton<Gandalf.ViewModels.Nudging.NudgingDialogViewModelStateManager>(() => Mvx.IocConstruct<Gandalf.ViewModels.Nudging.NudgingDialogViewModelStateManager>());
            Mvx.LazyConstructAndRegisterSingleton<ViewModels.Help.HelpViewModelStateManager>(() => Mvx.IocConstruct<ViewModels.Help.HelpViewModelStateManager>());
            Mvx.LazyConstructAndRegisterSingleton<ViewModels.OpenTok.TAStateManager>(() => Mvx.IocConstruct<ViewModels.OpenTok.TAStateManager>());

            Mvx.LazyConstructAndRegisterSingleton<ROS.RFU.RfuFlowManager>(() => Mvx.IocConstruct<ROS.RFU.RfuFlowManager>());
            Mvx.LazyConstructAndRegisterSingleton<Consent.ConsentFlowManager>(() => Mvx.IocConstruct<Consent.ConsentFlowManager>());
            Mvx.LazyConstructAndRegisterSingleton<Favorites.FavoriteManager>(() => Mvx.IocConstruct<Favorites.FavoriteManager>());
            Mvx.LazyConstructAndRegisterSingleton<ADLManager>(() => Mvx.IocConstruct<ADLManager>());
            
            // Each interface is resolved through the concrete singleton registered above, so
            // IProgramManager and ProgramManager give the same instance rather than two separate
            // ones.
            Mvx.LazyConstructAndRegisterSingleton<IProgramManager>(() => Mvx.Resolve<ProgramManager>());
            Mvx.LazyConstructAndRegisterSingleton<Favorites.IFavoriteManager>(() => Mvx.Resolve<Favorites.FavoriteManager>());
            Mvx.LazyConstructAndRegisterSingleton<Nudging.INudgingManager>(() => Mvx.Resolve<Nudging.NudgingManager>());
            
            // AppStart is registered here as the MvvmCross start object; like the others it is not
            // built until it is resolved.
            Mvx.LazyConstructAndRegisterSingleton<IMvxAppStart>(() => Mvx.IocConstruct<AppStart>());
            Mvx.LazyConstructAndRegisterSingleton<Migration.IMigrationManager>(() => Mvx.IocConstruct<Migration.MigrationManager>());
            Mvx.LazyConstructAndRegisterSingleton<IChargingManager>(() => Mvx.IocConstruct<ChargingManager>());
            Mvx.LazyConstructAndRegisterSingleton<IReceiverInEarManager>(() => Mvx.IocConstruct<ReceiverInEarManager>());
            
            Mvx.LazyConstructAndRegisterSingleton<Managers.IStartupManager>(() => Mvx.IocConstruct<Managers.StartupManager.StartupManager>());
            Mvx.LazyConstructAndRegisterSingleton< Home.SmartAdjust.ISmartAdjustmentManager>(() => Mvx.IocConstruct<Home.SmartAdjust.SmartAdjustmentManager>());

            Mvx.LazyConstructAndRegisterSingleton<IBatteryStatusService>(() => Mvx.IocConstruct<BatteryStatusService>());
            Mvx.LazyConstructAndRegisterSingleton<NavigationFlow.INavigationFlowManager>(() => Mvx.IocConstruct<NavigationFlow.AutoNavigationFlowManager>());
            Mvx.LazyConstructAndRegisterSingleton<Gandalf.ViewModels.FittingRating.IFittingRatingNavigationManager>(() => Mvx.IocConstruct<Gandalf.ViewModels.FittingRating.FittingRatingNavigationManager>());
            Mvx.LazyConstructAndRegisterSingleton<Gandalf.ViewModels.FittingRating.IFittingRatingRepository>(() => Mvx.IocConstruct<Gandalf.ViewModels.FittingRating.FittingRatingRepository>());
            Mvx.LazyConstructAndRegisterSingleton<ICustomBrandManager>(() => Mvx.IocConstruct<CustomBrandManager>());
            Mvx.LazyConstructAndRegisterSingleton<ITermsManager>(() => Mvx.IocConstruct<TermsManager>());
            Mvx.LazyConstructAndRegisterSingleton<IDHRManager>(() => Mvx.IocConstruct<DHRManager>());
            Mvx.LazyConstructAndRegisterSingleton<IDHRRepository>(() => Mvx.IocConstruct<DHRRepository>());
          
            Mvx.LazyConstructAndRegisterSingleton<IFeatureFilterHelper>(() => Mvx.IocConstruct<FeatureFilterHelper>());
            Mvx.LazyConstructAndRegisterSingleton<ISessionIDsGenerator>(() => Mvx.IocConstruct<SessionIDsGenerator>());
            Mvx.LazyConstructAndRegisterSingleton<IVideoCallManager>(() => Mvx.IocConstruct<WebRTCManager>());
            Mvx.LazyConstructAndRegisterSingleton<IBondingManager>(() => Mvx.IocConstruct<BondingManager>());
            Mvx.LazyConstructAndRegisterSingleton<IShowBondAlertUseCase>(()=>Mvx.IocConstruct<ShowBondAlertUseCase>());
            Mvx.LazyConstructAndRegisterSingleton<Model.IFirmwareUpdateManager>(() => Mvx.IocConstruct<Model.FirmwareUpdateManager>());
            Mvx.LazyConstructAndRegisterSingleton<IBadgeManager>(() => Mvx.IocConstruct<BadgeManager>());
            Mvx.LazyConstructAndRegisterSingleton<IVoipCloudWrapper>(() => Mvx.IocConstruct<VoipCloudWrapper>());

            // Runs between the lazy singleton registrations and the RegisterType calls below.
            WhatsNewFeature.Setup();
            
            // RegisterType registers a type mapping rather than a singleton, so each resolve of
            // these interfaces makes a new instance.
            Mvx.RegisterType<Managers.HearingSystemManager.IHearingSystemManager, Managers.HearingSystemManager.HearingSystemManager>();
            Mvx.RegisterType<IVolumeManager, VolumeManager>();
            Mvx.RegisterType<IMvxJsonConverter, MvxJsonConverter>();
            Mvx.RegisterType<IVoipPermissionsBadgeManager, VoipPermissionsBadgeManager>();
            Mvx.RegisterType<IFavoriteExecuter, FavoriteExecuter>();
            // This registration is what makes the CanResolve check further down succeed, so the
            // external tracker transport service is built.
            Mvx.RegisterType<IEventPersistence, CyveZo.App.Tracking.Gandalf.Persistence.EventPersistence>();

            // Singleton.Set entries go into a separate registry; they only become resolvable
            // through Mvx after MoveSingletonsToMvx runs below.
            Singleton.Set<Model.IConnectionManagerConfiguration>(new LazySingletonFactory(() => Mvx.IocConstruct<Managers.ConnectionConfigurationManager>()));
            Singleton.Set<BLE.GATT.IGATTDescriptionManager>(new BLE.GATT.BLENameManagerFactory());
            Singleton.Set<BLE.HI.IHIPlatformDeviceManager>(new BLE.HI.HIPlatformDeviceManagerFactory());

            Singleton.Set<IFavoritesDataAccess>(new FavoritesDataAccessPersistenceFactory());
            Singleton.Set<Model.IConnectionManager>(new Model.ConnectionManagerFactory());
            Singleton.Set<ParameterCache>(new LazySingletonFactory(() => new ParameterCache()));
            Singleton.Set<FinderLocationManager>(new LazySingletonFactory(() => Mvx.IocConstruct<FinderLocationManager>()));
            Singleton.Set<ICloudManager>(new CloudManagerFactory());

            //HIC
            var assemblyPath = $"{nameof(Resources)}.{"HearingInstrumentChecker.json"}";
            // The resource name is built with nameof, so the first one becomes
            // "Resources.HearingInstrumentChecker.json" and must match the embedded resource's
            // logical name exactly.
            var assembly = typeof(Resources.Strings).GetTypeInfo().Assembly;
            // GetManifestResourceStream returns null for a name that is not embedded, and
            // StreamReader then throws ArgumentNullException, which stops Initialize.
            Stream stream = assembly.GetManifestResourceStream(assemblyPath);
            string text;
            using (var reader = new StreamReader(stream))
            {
                // The raw text is kept in a local because it is written to user settings again at
                // the end of Initialize.
                text = reader.ReadToEnd();
            }
            // Deserialized checker data is handed to the model's static loader before the hearing
            // model factory below is set.
            Model.Connectivity connectivity = JsonConvert.DeserializeObject<Model.Connectivity>(text);
            Model.HearingInstrumentCheckerJSON.LoadHearingInstrumentCheckerJson(connectivity);

            //hic custom conf
            string pathCommon = $"{nameof(Resources)}.{"common_conf.json"}";
            assembly = typeof(Strings).GetTypeInfo().Assembly;
            Stream streamCommon = assembly.GetManifestResourceStream(pathCommon);
            string textCommon;
            using (var reader = new StreamReader(streamCommon))
            {
                textCommon = reader.ReadToEnd();
            }
            // The common brand configuration follows the same read, deserialize and load steps as
            // the checker file above.
            Model.CommonBrand commonBrand = JsonConvert.DeserializeObject<Model.CommonBrand>(textCommon);
            Model.CommonCheckerJSON.LoadCommonCheckerJson(commonBrand);

            //hic demo program IDs
            string demoModeConfigFile = $"{nameof(Resources)}.{"DemoModeConfiguration.json"}";
            assembly = typeof(Strings).GetTypeInfo().Assembly;
            Stream streamDemoMode = assembly.GetManifestResourceStream(demoModeConfigFile);
            string textDemoMode;
            using (var reader = new StreamReader(streamDemoMode))
            {
                // Unlike the other two files, this text is not deserialized here; the hearing
                // model factory gets it as a raw string.
                textDemoMode = reader.ReadToEnd();
            }

            // The factory receives both host flags, the demo-mode JSON and GetDemoModeProgramName
            // as the delegate for naming demo programs.
            Singleton.Set<Model.IHearingModel>(new Model.HearingModelFactory(
                _runningInDevice,
                _runningOnDroid,
                textDemoMode,
                GetDemoModeProgramName,
                new Model.HearingInstrumentCheckerFactory()));

            Singleton.Set<IBleScanManager>(new BleScanManagerFactory());
            Singleton.Set<IEntryFlowManager>(new EntryFlowManagerFactory());
            Singleton.Set<ViewModels.EntryFlow.IEntryFlowEvents>(new ViewModels.EntryFlow.EntryFlowEventsFactory());

            //set cloudmanager enviroment here
            try
            {
                // An exception from this lookup is swallowed by the catch below, so
                // ConfigurationManager is then never set in the registry. Exceptions thrown later
                // inside the lambda are not caught here.
                var environmentData = CloudConstants.GetCloudEnvironmentData(Settings.Environment);
                // The environment data is read once, outside the lambda, so the lazy factory only
                // captures the URL and key that were resolved at startup. The loaded configuration's
                // logging settings are applied.
                Singleton.Set<ConfigurationManager>(new LazySingletonFactory(() =>
                {
                    var configurationManager = new ConfigurationManager(environmentData.CloudUrl, environmentData.SubscriptionKey);
                    var configuration = configurationManager.Configuration;
                    // The lambda resolves ILoggingManager from Mvx when the configuration manager
                    // is first requested. It pushes the console, file and level settings from the
                    // loaded configuration.
                    Mvx.Resolve<Managers.LoggingManager.ILoggingManager>().UpdateLoggingState(configuration.LogToConsole, configuration.LogToFile, configuration.LogLevel);
                    return configurationManager;
                }));
            }
            catch (Exception)
            {
                // Skip this environment value as it is probably not in the CloudConstants now.
            }

            // All Singleton.Set calls above must already be done here, because the bridge walks
            // the installed manager types.
            MoveSingletonsToMvx();

            var osType = Mvx.Resolve<IAppInfo>().AppConfiguration;
            // The resource key depends on the build configuration: a Debug configuration reads
            // "AppcenterDebugKey", and any other reads "AppcenterKey".
            var appcenterKey = Mvx.Resolve<System.Resources.ResourceManager>().GetString(osType == AppConfiguration.Debug ? "AppcenterDebugKey" : "AppcenterKey");
            Mvx.RegisterSingleton<ICrashReporter>(new AppCenterCrashReporter(appcenterKey));
            // One MultiTracker instance fans events out to both the console tracker and the App
            // Center tracker.
            var multiTracker = new MultiTracker(false,
                new ConsoleTracker(),
                new AppCenterTracker(appcenterKey));
            // The same MultiTracker instance is registered under both IMultiTracker and
            // INativeTracker.
            Mvx.RegisterSingleton<IMultiTracker>(multiTracker);
            Mvx.RegisterSingleton<INativeTracker>(multiTracker);
            Mvx.LazyConstructAndRegisterSingleton<ITracker>(() => Mvx.IocConstruct<Tracker>());
            Mvx.LazyConstructAndRegisterSingleton<IWatchTracker>(() => Mvx.IocConstruct<WatchTracker>());
            // ConstructAndRegisterSingleton builds the instance at once, so its dependencies must
            // already be registered at this point, unlike the lazy ones above.
            Mvx.ConstructAndRegisterSingleton<ITrackingEnabledService, TrackingEnabledService>();
            Mvx.ConstructAndRegisterSingleton<IHearingInstrumentTrackingService, HearingInstrumentTrackingService>();
            // The transport service is only created when an event persistence is resolvable.
            if (Mvx.CanResolve<IEventPersistence>())
            {
                Mvx.ConstructAndRegisterSingleton<IExternalTrackerTransportService, ExternalTrackerTransportService>();
            }

            // Runs after the Singleton bridge, since GeneralCode gets IPersistenceManager from
            // Mvx.
            ExecuteCodeBeforeAppStart();

            Mvx.ConstructAndRegisterSingleton<IStartupService, StartupService>();
            Mvx.ConstructAndRegisterSingleton<Model.Managers.IConnectionStateManager, Model.Managers.ConnectionStateManager>();
            Mvx.ConstructAndRegisterSingleton<ILocationPermissionsManager, LocationPermissionsManager>();

            // The blocking .Result is used on the Singleton registry's task to get the persistence
            // manager without awaiting.
            Persistence.IPersistenceManager pers = Singleton.Get<Persistence.IPersistenceManager>().Result;
            // The three JSON texts are stored under their resource names as keys, for example
            // "Resources.common_conf.json" for the common configuration.
            pers.SetUserSetting(assemblyPath, text);
            pers.SetUserSetting(pathCommon, textCommon);
            pers.SetUserSetting(demoModeConfigFile, textDemoMode);
        }

        /// <summary>
        /// Starts the Singleton registry synchronously, then registers each installed manager type
        /// in Mvx with a factory that blocks on Singleton.Get, so Mvx resolves give the registry's
        /// instance.
        /// </summary>
        void MoveSingletonsToMvx()
        {
            // Migration code for Singletons
            Singleton.StartUp().Wait();

            foreach (var managerType in Singleton.ManagerTypesInstalled)
            {
                // The lambda captures the loop variable managerType; in C# 5 and later each
                // foreach iteration gets its own copy, so each registration keeps its own type.
                Mvx.RegisterSingleton(managerType, () => Singleton.Get(managerType).Result);
            }
        }

        /// <summary>
        /// Runs GeneralCode first and then DebugCode, which is empty.
        /// </summary>
        void ExecuteCodeBeforeAppStart()
        {
            GeneralCode();
            DebugCode();
        }

        void GeneralCode()
        {
            // Enable - Early to access backup on user events
            Mvx.GetSingleton<Persistence.IPersistenceManager>().SetUserSetting("settings.entry.flow.usertracking", true);

            // Initialize DHR Manager
            Mvx.GetSingleton<IDHRManager>();
            
            // Migration tasks are only queued here; this method does not run them.
            var migrationManager = Mvx.GetSingleton<Migration.IMigrationManager>();
            // Tasks are added in order: persistence, then favorites, then onboarding.
            migrationManager.AddTask(Mvx.IocConstruct<Migration.Tasks.PersistenceMigration>());
            migrationManager.AddTask(Mvx.IocConstruct<Migration.Tasks.FavoritesMigrationTask>());
            migrationManager.AddTask(Mvx.IocConstruct<Migration.Tasks.OnboardingMigrationTask>());

        }

        /// <summary>
        /// Empty hook called by ExecuteCodeBeforeAppStart after GeneralCode.
        /// </summary>
        void DebugCode()
        {

        }

        /// <summary>
        /// Callback for HearingModelFactory that maps an environment id to a localized program name
        /// from the Strings resources.
        /// </summary>
        private string GetDemoModeProgramName(int unifiedEnvId, Model.ProgramAccessoryType accessoryType)
        {
            // The switch compares against enum values cast to int, because the id arrives as a
            // plain int.
            switch (unifiedEnvId)
            {
                case (int)AM_UnifiedEnvironment.GetAll:
                    return H.ProgramNameAllAround;
                case (int)AM_UnifiedEnvironment.Restaurant:
                    return H.ProgramNameRestaurant;
                case (int)AM_UnifiedEnvironment.Music:
                    return H.ProgramNameMusic;
                case (int)AM_UnifiedEnvironment.Outdoor:
                    return H.ProgramNameOutdoor;
                case (int)AM_UnifiedEnvironment.Lecture:
                    return H.ProgramNameLecture;
                case (int)AM_UnifiedEnvironment.Traffic:
                    return H.ProgramNameTraffic;
                case (int)AM_UnifiedEnvironment.BeastMode:
                    return H.ProgramNameBeastMode;
                case (int)AM_UnifiedEnvironment.HeadsetMic:
                    return H.ProgramNameAccessorySpouseMic;
                case (int)AM_UnifiedEnvironment.StreamerDemoStereo:
                    // Only the streamer demo case uses accessoryType: TVBox1 gives the TV1 name,
                    // and any other accessory type gives the TV2 name.
                    return accessoryType == Model.ProgramAccessoryType.TVBox1 ? H.ProgramNameStreamerDemoTV1 : H.ProgramNameStreamerDemoTV2;
                default:
                    // Ids not listed above return null, so callers must handle a missing name.
                    return null;
            }
        }
    }
}
