using System;
using System.Linq.Expressions;
using BLE.HI;
using Common;
using Common.Logging;
using Newtonsoft.Json;
using Common.ErrorHandling;
using Persistence;

namespace Model
{
    /// <summary>
    /// Represents a hearing model.
    /// </summary>
    public class HearingModel : NotifyPropertyChangedBase, IHearingModel
    {
    

        /// <summary>
        /// Stored under HearingModelVersionKey on startup. When the stored value differs, the
        /// persisted demo and locked-in instrument settings are cleared, so changing this number
        /// wipes saved instrument data once.
        /// </summary>
        internal const int HearingModelVersion = 30;

        internal const string HearingModelVersionKey = "model.hearing.model.version";
        internal const string DemoModeConfigurationVersionKey = "model.demo.mode.configuration.version";

        internal const string LockedInHILeftKey = "model.locked.in.hi.left";
        internal const string LockedInHIRightKey = "model.locked.in.hi.right";
        /// <summary>
        /// Per-instrument settings keys are this prefix followed by the instrument UUID, as built
        /// by HearingInstrumentSettingName.
        /// </summary>
        internal const string HearingInstrumentKeyPrefix = "model.hearinginstrument-";

        /// <summary>
        /// When HISide has enumbration value Left_Or_Single, instrument with this UUID
        /// can match with anything. Used only for pairing screens.
        /// </summary>
        internal const string NotUsedHIUUID = "12345678-1234-1234-1234-FFFFFFFFFFFF";
        /// <summary>
        /// Demo Mode Left HI UUID.
        /// </summary>
        internal const string LeftHIDemoModeUUID = "12345678-1234-1234-1234-000000000000";
        /// <summary>
        /// Demo Mode Right HI UUID.
        /// </summary>
        internal const string RightHIDemoModeUUID = "12345678-1234-1234-1234-111111111111";
        /// <summary>
        /// Unknown Bimodal Side UUID.
        /// </summary>
        internal const string UnknownBimodalUUID = "12345678-1234-1234-1234-555555555555";

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HearingModel>();

        private LogManager logManager;
        private IPersistenceManager persistenceManager;
        /// <summary>
        /// Static and overwritten by every constructor call, so all instances share the delegate
        /// from the most recently created model.
        /// </summary>
        private static GetDemoModeProgramName GetDemoModeProgramName;
        /// <summary>
        /// Static for the same reason; instruments reach it through
        /// GetHearingInstrumentCheckerFactory without holding a model.
        /// </summary>
        private static ICreator<HearingInstrumentCheckerBase> hearingInstrumentCheckerFactory;

        private IHearingSystem demoHearingSystem;
        private IHearingSystem liveHearingSystem;
        private IHearingSystem currentHearingSystem;


        /// <summary>
        /// Creates a new hearing model with the specified configuration
        /// </summary>
        /// <param name="runningInDevice">true if the application is running in an iOS or Android device, false otherwise</param>
        /// <param name="runningOnDroid">true if the application is running on Android, false if it's running on iOS</param>
        /// <param name="demoModeConfigurationJSON">the demo mode configuration</param>
        /// <param name="hearingInstrumentCheckerFactory">factory to create hearing instrument checker for hearing instrument objects</param>
        public HearingModel(bool runningInDevice, bool runningOnDroid, String demoModeConfigurationJSON, GetDemoModeProgramName getDemoModeProgramName,  ICreator<HearingInstrumentCheckerBase> hearingInstrumentCheckerFactory ) 
        {
            logger.Trace("HearingModel Constructor RunningInDevice: {0} RunningOnDroid: {1}", runningInDevice, runningOnDroid);

            this.RunningInDevice = runningInDevice;
            this.RunningOnDroid = runningOnDroid;
            this.DemoModeConfigurationJSON = demoModeConfigurationJSON;

            GetDemoModeProgramName = getDemoModeProgramName;
            HearingModel.hearingInstrumentCheckerFactory = hearingInstrumentCheckerFactory;

            // Blocks the calling thread until the LogManager singleton is ready. The factory lists
            // LogManager as a dependency, so it is expected to exist before this model is built.
            var logManagerTask = Singleton.Get<LogManager>();
            logManagerTask.Wait();
            logManager = logManagerTask.Result;

            var persistenceManagerTask = Singleton.Get<IPersistenceManager>();
            persistenceManagerTask.Wait();
            persistenceManager = persistenceManagerTask.Result;

            // This is async void and is not awaited. It runs synchronously only up to its first
            // await; persistenceManager is resolved above, so the DemoMode read below can use it
            // on a device.
            InitialisePersistenceManager();

            // The demo system receives the configuration JSON; the live system is built with an
            // empty string.
            demoHearingSystem = new HearingSystem(true, DemoModeConfigurationJSON);
            (demoHearingSystem as HearingSystem).OwnerHM = this;
            liveHearingSystem = new HearingSystem(false, "");
            (liveHearingSystem as HearingSystem).OwnerHM = this;

            // Off device, DemoMode always returns true, so the demo system is selected without
            // reading persistence.
            CurrentHearingSystem = DemoMode ? demoHearingSystem : liveHearingSystem;
        }

        public event CurrentHearingSystemChanged CurrentHearingSystemChanged;
        public event EventHandler<HearingSystemChangedEventArgs> HearingSystemChanged;

        public bool RunningInDevice { get; }

        public bool RunningOnDroid { get; }

        internal String DemoModeConfigurationJSON { get; }

        internal static GetDemoModeProgramName GetDemoModeProgramNameDeleg()
        {
            return GetDemoModeProgramName;
        }

        internal static ICreator<HearingInstrumentCheckerBase> GetHearingInstrumentCheckerFactory()
        {
            return hearingInstrumentCheckerFactory;
        }

        /// <summary>
        /// Factory to create hearing instrument checker object for a hearing instrument.
        /// Hearing instruments has reference to model, through which factory is accessed.
        /// </summary>
        public ICreator<HearingInstrumentCheckerBase> HearingInstrumentCheckerFactory
        {
            get
            {
                return GetHearingInstrumentCheckerFactory();
            }
        }


        internal IHearingSystem DemoHearingSystem
        {
            get { return demoHearingSystem; }
        }

        public IHearingSystem LiveHearingSystem => liveHearingSystem;

        public IHearingSystem CurrentHearingSystem
        {
            get { return currentHearingSystem; }

            private set
            {
                logger.Trace("SetCurrentHearingSystem: {0} ", DemoMode ? "Demo" : "Live");


                // The old system is inferred from the current DemoMode, not read from
                // currentHearingSystem. Callers must update the demo setting before assigning, as
                // the DemoMode setter does.
                var oldHS = DemoMode ? liveHearingSystem : demoHearingSystem;
                currentHearingSystem = value;

                // Both events fire on every assignment, even when value equals the previous
                // system.
                CurrentHearingSystemChanged?.Invoke(oldHS, currentHearingSystem);

                HearingSystemChanged?.Invoke(this, new HearingSystemChangedEventArgs(oldHS, currentHearingSystem));
            }
        }

        public bool DemoMode
        {
            get
            {
                // Outside a device there is no live hardware, so demo mode is forced on. Setting
                // false then never changes anything, because the comparison below keeps seeing
                // true.
                if(!RunningInDevice)
                {
                   return true;
                }

                return persistenceManager.GetUserSettingAsBool("settings.demo.mode");
            }

            set
            {
                logger.Trace("SetDemoMode: {0}", value);

                if (value != DemoMode)
                {           
                    // Persist first, so the DemoMode reads that follow return the new value.
                    persistenceManager.SetUserSetting("settings.demo.mode", value);

                    // The field is assigned before the property, so the setter's events see the
                    // new system already in place.
                    currentHearingSystem = DemoMode ? demoHearingSystem : liveHearingSystem;

                    RaisePropertyChanged(() => DemoMode);

                    // Use the property to validate that what is said above is what is done
                    CurrentHearingSystem = currentHearingSystem;
                }
            }
        }



        /// <summary>
        /// Call this when the hearing system has been completed externally.
        /// </summary>
        internal void TriggerSystemCompleted()
        {
            // Notify listeners
            CurrentHearingSystemChanged?.Invoke(currentHearingSystem, currentHearingSystem);

        }

        internal void LogMessage(string title, string message)
        {
            logger.Info("{0} - {1}", title, message);
            logManager.PresentMessage(MessageLevel.Information, LogSource.Model, title, message);
        }

        /// <summary>
        /// Get hearing instrument setting name in setting json file.
        /// </summary>
        internal static string HearingInstrumentSettingName(string uuid)
        {
            return HearingInstrumentKeyPrefix + uuid;
        }


        private async void InitialisePersistenceManager()
        {
            logger.Trace("InitialisePersistenceManager");
            // Get persistence manager from singleton class
            persistenceManager = await Singleton.Get<IPersistenceManager>();
            // Get settings path from platform-specific application singleton class
            var configuration = DeviceStorage.GetInstance();

            // Model version has changed
            var persistedModelVersion = persistenceManager.GetUserSettingAsInt(HearingModelVersionKey);
            // -1 means no version has been stored yet, as on first run. In that case nothing is
            // discarded; the current version is just recorded below.
            if (persistedModelVersion != -1 && persistedModelVersion != HearingModelVersion)
            {
                logger.Info("Discarding persisted hearing instrument content due to updated hearing model version");

                // Emptying the demo entries makes the seeding step at the end of this method
                // rebuild them.
                persistenceManager.SetUserSetting(HearingInstrumentSettingName(HearingModel.LeftHIDemoModeUUID), "");
                persistenceManager.SetUserSetting(HearingInstrumentSettingName(HearingModel.RightHIDemoModeUUID), "");

                // Also clear from locked in HI:s stored HI mode
                var lockedInLeftHIUUID = persistenceManager.GetUserSettingAsString(HearingModel.LockedInHILeftKey);

                // The placeholder UUID used on pairing screens has no stored instrument data to
                // clear.
                if (!string.IsNullOrEmpty(lockedInLeftHIUUID) && lockedInLeftHIUUID != HearingModel.NotUsedHIUUID)
                {
                    persistenceManager.SetUserSetting( HearingInstrumentSettingName(lockedInLeftHIUUID), "");
                }

                var lockedInRightHIUUID = persistenceManager.LockInRightInstrument();

                if (!string.IsNullOrEmpty(lockedInRightHIUUID) && lockedInRightHIUUID != HearingModel.NotUsedHIUUID)
                {
                    persistenceManager.SetUserSetting(HearingInstrumentSettingName(lockedInRightHIUUID), "");
                }

                // Flushes only inside this branch; the later writes in this method are not flushed
                // here.
                persistenceManager.FlushUserSettings();

            }
            persistenceManager.SetUserSetting(HearingModelVersionKey, HearingModelVersion);
            // Check the version of demo mode configuration and reset the demo mode hearing instrument setting
            // if the demo mode configuration has been updated.
            if (!string.IsNullOrEmpty(DemoModeConfigurationJSON))
            {
                // Like the model version, -1 means none stored, and then the demo entries are
                // kept.
                var persistedDemoModeVersion = persistenceManager.GetUserSettingAsInt(DemoModeConfigurationVersionKey);
                var demoModeConfig = DemoModeConfiguration.LoadDemoModeConfiguration(DemoModeConfigurationJSON);
                if (persistedDemoModeVersion != -1 && persistedDemoModeVersion != demoModeConfig.Version)
                {
                    logger.Info(
                        "Discarding persisted demo mode hearing instrument content due to updated demo mode configuration version");
                    persistenceManager.SetUserSetting(HearingInstrumentSettingName(HearingModel.LeftHIDemoModeUUID),
                        "");
                    persistenceManager.SetUserSetting(HearingInstrumentSettingName(HearingModel.RightHIDemoModeUUID),
                        "");
                }

                persistenceManager.SetUserSetting(DemoModeConfigurationVersionKey, demoModeConfig.Version);
            }

            // Seeding runs when either demo entry is empty, and it rewrites both sides.
            if (persistenceManager.GetUserSettingAsString(HearingInstrumentSettingName(LeftHIDemoModeUUID)) == "" ||
                persistenceManager.GetUserSettingAsString(HearingInstrumentSettingName(RightHIDemoModeUUID)) == "")
            {
                // Initialize Demo mode hiearing instruments

                foreach (var side in Enum.GetValues(typeof(HearingInstrumentSide)))
                {
                    // Create hearing instrument with side only to detach demo mode bindons. Default bindons are used if demo mode bindon configurations is empty.
                    var hearingInstrument = new HearingInstrument((HearingInstrumentSide)side);
                    // Without configuration JSON the instrument keeps its default bindons and is
                    // stored with only its side and UUID.
                    if (!string.IsNullOrEmpty(DemoModeConfigurationJSON))
                    {
                        var demoModeBinding = new HIPlatformBindingDemo(DemoModeConfigurationJSON);
                        await demoModeBinding.AttachHearingInstrumentToHIPlatform(hearingInstrument, null, false, null);
                    }

                    // Every side other than Left gets the right demo UUID, so an enum with more
                    // than two values would overwrite the right entry.
                    hearingInstrument.UUID = (HearingInstrumentSide)side == HearingInstrumentSide.Left ? LeftHIDemoModeUUID : RightHIDemoModeUUID;
                    var hisettings = JsonConvert.SerializeObject(hearingInstrument);

                    persistenceManager.SetUserSetting(HearingInstrumentSettingName(hearingInstrument.UUID), hisettings);
                }
            }
        }

    }

}
