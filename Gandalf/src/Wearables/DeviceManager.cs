/*
 * DeviceManager holds a ConnectionManager and a ModelObserver only while it is active. It creates
 * both when a session reports that it is available, and drops them on CloseDown. ModelObserver
 * listens to user settings, the hearing model, both hearing instruments, the program manager, the
 * selected program with its smart adjustment, and the connection manager's discovery state. For
 * each event it builds a complete or partial model message with a new ModelMapper over the current
 * hearing system. The message goes out through the device manager's ConnectionManager and is not
 * sent while that is null. Cached setting values and the last sent program and favorite indices
 * decide which entries are added.
 */
using Common;
using Gandalf.Common;
using Persistence;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
namespace Gandalf.Wearables
{
    using Model;

    /// <summary>
    /// Factory base for device managers. It declares no dependencies (null, not an empty list),
    /// asks for background initialization and leaves instance creation to subclasses.
    /// </summary>
    public abstract class DeviceManagerFactory : ICreator<object>, IManagerFactory
    {
        public List<Type> Dependencies => null;
        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Background;
        public abstract Task<object> CreateInstance();
    }

    /// <summary>
    /// Active is true only from a StartupWithSession call on an available session until the next
    /// CloseDown. ConnectionManager and ModelObserver are null outside that span, including before
    /// the first startup.
    /// </summary>
    public abstract class DeviceManager : IDeviceManager
    {
        public bool Active { get; private set; }
        public ConnectionManager ConnectionManager { get; private set; }

        /// <summary>
        /// When the session is not available nothing changes, so an inactive manager stays
        /// inactive. When it is called again while active, both objects are created anew and
        /// replace the earlier ones.
        /// </summary>
        public void StartupWithSession(DeviceSession session)
        {
            if (session.IsAvailable())
            {
                // The connection manager is created and stored before the model observer, so
                // anything that reads this manager's ConnectionManager while the observer is being
                // built already sees it.
                ConnectionManager = CreateConnectionManager();
                ModelObserver = CreateModelObserver();

                Active = true;
            }
        }

        /// <summary>
        /// Does nothing when inactive. Otherwise it only drops the references and clears Active,
        /// and calls nothing on the objects it releases.
        /// </summary>
        public void CloseDown()
        {
            if (Active)
            {
                ConnectionManager = null;
                ModelObserver = null;
                Active = false;
            }
        }

        public abstract bool Start();

        public abstract bool DeviceHasPairedDevice();

        public abstract bool DeviceHasAppInstalled();

        public abstract ConnectionManager CreateConnectionManager();

        public abstract ModelObserver CreateModelObserver();

        public ModelObserver ModelObserver { get; private set; }

        protected DeviceManager()
        {
            Active = false;
        }
    }


    /// <summary>
    /// DeviceManager consults only IsAvailable, in StartupWithSession.
    /// </summary>
    public abstract class DeviceSession
    {
        public abstract void Activate(object owner);

        public abstract bool HasPairedDevice();

        public abstract bool HasAppInstalled();

        public abstract bool IsAvailable();

        public abstract bool IsReady();
        public abstract void SendMessage(Message message);

        /// <summary>
        /// Subclasses report no support unless they override this.
        /// </summary>
        public virtual bool IsSupported()
        {
            return false;
        }
    }

    /// <summary>
    /// Subscriptions to settings, the hearing model, the connection manager and the program manager
    /// are made once in the constructor. Only the instrument, program and smart-adjustment
    /// subscriptions are moved later.
    /// </summary>
    public class ModelObserver
    {

        #region Fields
        private readonly IDeviceManager deviceManager;

        private readonly IDeviceProtocol deviceProtocol;

        private IHearingModel hearingModel;

        private IHearingSystem hearingSystem;

        private Gandalf.Home.SmartAdjust.ISmartAdjustmentManager smartManager;

        private IPersistenceManager persistenceManager;

        private ProgramManager programManager;

        private IConnectionManager connectionManager;

        /// <summary>
        /// Gates only OnHearingInstrumentPropertyChanged; settings, program, demo-mode and
        /// collection messages are sent regardless.
        /// </summary>
        private bool sendUpdateNotifications = true;

        /// <summary>
        /// Last seen values of the four watched settings. OnUserSettingChanged compares fresh reads
        /// against them because it does not look at its event arguments.
        /// </summary>
        private bool entryFlowCompletedCachedValue;
        private bool? watchSettingsDigitalCrownCachedValue = true;
        private bool? watchSettingsHapticFeedbackCachedValue = false;
        private bool? watchSettingsSoundEnhancerCachedValue = false;

        /// <summary>
        /// int.MinValue marks that no selection has been sent yet. Program indices are ushort and
        /// never equal it, so the first HandleOnProgramChanged always sees a program change. For
        /// favorites, -1 separately means none.
        /// </summary>
        private int CurrentlySelectedLeftProgramIndex = int.MinValue;
        private int CurrentlySelectedRightProgramIndex = int.MinValue;
        private int CurrentlySelectedFavoriteId = int.MinValue;

        private static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<ModelObserver>();

        #endregion

        /// <summary>
        /// Resolves its four services by blocking on each Singleton.Get task in turn. A faulted
        /// task makes Wait throw an AggregateException, and the observer is not built.
        /// </summary>
        public ModelObserver()
        {
            Task<IDeviceManager> dmTask = Singleton.Get<IDeviceManager>();
            dmTask.Wait();
            this.deviceManager = dmTask.Result;

            Task<IDeviceProtocol> dpTask = Singleton.Get<IDeviceProtocol>();
            dpTask.Wait();
            this.deviceProtocol = dpTask.Result;

            Task<IPersistenceManager> pmTask = Singleton.Get<IPersistenceManager>();
            pmTask.Wait();
            this.persistenceManager = pmTask.Result;

            Task<IConnectionManager> cmTask = Singleton.Get<IConnectionManager>();
            cmTask.Wait();
            this.connectionManager = cmTask.Result;

            this.connectionManager.DiscoverStateChanged += this.OnConnectionManagerDiscoverStateChanged;

            // Settings are read before OnUserSettingChanged is subscribed, so the defaults written
            // back below raise no messages through this observer.
            this.entryFlowCompletedCachedValue = this.persistenceManager.GetUserSettingAsBool("settings.entry.flow.completed");

            // A missing crown preference defaults to true and is stored, so later reads agree with
            // the cache.
            this.watchSettingsDigitalCrownCachedValue = this.persistenceManager.GetUserSettingAsBoolNullable("crown_adjustment_preference");
            if (this.watchSettingsDigitalCrownCachedValue == null)
            {
                this.watchSettingsDigitalCrownCachedValue = true;
                this.persistenceManager.SetUserSetting("crown_adjustment_preference", true);
            }

            // Whatever is stored, the haptic preference ends up false in both the cache and the
            // stored settings on every construction.
            this.watchSettingsHapticFeedbackCachedValue = this.persistenceManager.GetUserSettingAsBoolNullable("haptic_feedback_preference");
            this.watchSettingsHapticFeedbackCachedValue = false;
            this.persistenceManager.SetUserSetting("haptic_feedback_preference", false);

            // A missing sound-enhancer preference defaults to false and is stored.
            this.watchSettingsSoundEnhancerCachedValue = this.persistenceManager.GetUserSettingAsBoolNullable("sound_enhancer_preference");
            if (this.watchSettingsSoundEnhancerCachedValue == null)
            {
                this.watchSettingsSoundEnhancerCachedValue = false;
                this.persistenceManager.SetUserSetting("sound_enhancer_preference", false);
            }

            this.persistenceManager.OnUserSettingChanged += this.OnUserSettingChanged;
            this.hearingModel = MvvmCross.Platform.Mvx.GetSingleton<IHearingModel>();
            this.hearingModel.CurrentHearingSystemChanged += this.OnCurrentHearingSystemChanged;

            this.hearingModel.PropertyChanged += this.OnHearingModelPropertyChanged;

            this.smartManager = MvvmCross.Platform.Mvx.GetSingleton<Gandalf.Home.SmartAdjust.ISmartAdjustmentManager>();

            // The program manager is attached before the hearing system. Attaching the hearing
            // system submits the first complete model when a connection manager exists.
            this.AttachToProgramManager();
            this.AttachToHearingSystem(this.hearingModel.CurrentHearingSystem);
        }

        /// <summary>
        /// Resumes instrument property messages; changes made while they were disabled are not
        /// replayed.
        /// </summary>
        public void EnableUpdateNotifications()
        {
            this.sendUpdateNotifications = true;
        }

        /// <summary>
        /// Stops only instrument property messages until EnableUpdateNotifications is called.
        /// </summary>
        public void DisableUpdateNotifications()
        {
            this.sendUpdateNotifications = false;
        }

        #region Event handling

        /// <summary>
        /// Every setting change re-reads all four watched values and sends one partial message for
        /// each value that differs from its cache. Example: the crown cache is true and the stored
        /// value is now false, so the cache becomes false and a SettingsCrownUsed message is
        /// submitted. The cache is updated even when ConnectionManager is null, so that change is
        /// not sent later.
        /// </summary>
        private void OnUserSettingChanged(object sender, UserSettingsChangedEventArgs e)
        {
            // check if entry flow completed has changed
            bool actualEntryFlowCompletedValue = this.persistenceManager.GetUserSettingAsBool("settings.entry.flow.completed");
            bool? actualWatchSettingsDigitalCrownValue = this.persistenceManager.GetUserSettingAsBoolNullable("crown_adjustment_preference");
            bool? actualWatchSettingsHapticFeedbackValue = this.persistenceManager.GetUserSettingAsBoolNullable("haptic_feedback_preference");
            bool? actualWatchSettingsSoundEnhancerValue = this.persistenceManager.GetUserSettingAsBoolNullable("sound_enhancer_preference");

            if (actualEntryFlowCompletedValue != this.entryFlowCompletedCachedValue)
            {
                this.entryFlowCompletedCachedValue = actualEntryFlowCompletedValue;

                ModelMapper modelMapper = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                Message message = modelMapper.BuildPartialModelMessageForKey(ModelKey.EntryFlowCompleted);

                this.deviceManager.ConnectionManager?.SubmitMessage(message, MessageType.PartialModel);
            }
            if (actualWatchSettingsDigitalCrownValue != this.watchSettingsDigitalCrownCachedValue)
            {
                this.watchSettingsDigitalCrownCachedValue = actualWatchSettingsDigitalCrownValue;

                ModelMapper modelMapper = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                Message message = modelMapper.BuildPartialModelMessageForKey(ModelKey.SettingsCrownUsed);

                this.deviceManager.ConnectionManager?.SubmitMessage(message, MessageType.PartialModel);
            }
            if (actualWatchSettingsHapticFeedbackValue != this.watchSettingsHapticFeedbackCachedValue)
            {
                this.watchSettingsHapticFeedbackCachedValue = actualWatchSettingsHapticFeedbackValue;

                ModelMapper modelMapper = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                Message message = modelMapper.BuildPartialModelMessageForKey(ModelKey.SettingsCrownHapticFeedback);

                this.deviceManager.ConnectionManager?.SubmitMessage(message, MessageType.PartialModel);
            }
            if (actualWatchSettingsSoundEnhancerValue != this.watchSettingsSoundEnhancerCachedValue)
            {
                this.watchSettingsSoundEnhancerCachedValue = actualWatchSettingsSoundEnhancerValue;

                ModelMapper modelMapper = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                Message message = modelMapper.BuildPartialModelMessageForKey(ModelKey.SettingsShowSoundEnhancer);

                this.deviceManager.ConnectionManager?.SubmitMessage(message, MessageType.PartialModel);
            }
        }

        /// <summary>
        /// Moves the instrument subscriptions to the new system, re-attaches to the selected
        /// program on it, then submits a complete model. AttachToHearingSystem has already
        /// submitted one for the new system, so while connected a change sends two complete models.
        /// </summary>
        private void OnCurrentHearingSystemChanged(
         Model.IHearingSystem oldHearingSystem,
         Model.IHearingSystem newHearingSystem)
        {
            this.DetachFromHearingSystem(oldHearingSystem);
            this.AttachToHearingSystem(newHearingSystem);

            ProgramIndex? currentSelectedProgramIndex = this.programManager.GetCurrentSelectedProgramIndex();
            if (currentSelectedProgramIndex != null)
            {
                this.AttachToProgramWithIndex((int)currentSelectedProgramIndex.Value);
            }

            ModelMapper modelMapper = new ModelMapper(this.hearingModel.CurrentHearingSystem);

            Message completeModelMessage = modelMapper.BuildCompleteModelMessage();

            this.deviceManager.ConnectionManager?.SubmitMessage(completeModelMessage, MessageType.CompleteModel);
        }

        /// <summary>
        /// Only the DemoMode property produces a message; other hearing-model changes are ignored
        /// here.
        /// </summary>
        private void OnHearingModelPropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DemoMode" && this.deviceManager.ConnectionManager != null)
            {
                ModelMapper modelMapper = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                Message modelMessage = modelMapper.BuildPartialModelMessageForKey(ModelKey.DemoMode);

                this.deviceManager.ConnectionManager.SubmitMessage(modelMessage, MessageType.PartialModel);
            }
        }


        /// <summary>
        /// Detaching before attaching keeps repeated calls (from discovery, State and MixInState
        /// events) from stacking handlers on the same program. A null selected index does nothing.
        /// </summary>
        public void AttachToCurrentProgram()
        {
            ProgramIndex? currentSelectedProgramIndex
                            = this.programManager.GetCurrentSelectedProgramIndex();

            if (currentSelectedProgramIndex != null)
            {
                DetachFromProgramWithIndex((int)currentSelectedProgramIndex.Value);
                AttachToProgramWithIndex((int)currentSelectedProgramIndex.Value);
            }
        }

        /// <summary>
        /// Expects both HILeft and HIRight to be set, since it subscribes to each without a null
        /// check. It also records the system that the program attach and detach methods use.
        /// </summary>
        private void AttachToHearingSystem(Model.IHearingSystem newHearingSystem)
        {
            this.hearingSystem = newHearingSystem;

            this.hearingSystem.HILeft.PropertyChanged += this.OnHearingInstrumentPropertyChanged;
            this.hearingSystem.HIRight.PropertyChanged += this.OnHearingInstrumentPropertyChanged;

            ModelMapper modelMapper = new ModelMapper(this.hearingSystem);

            Message completeModelMessage = modelMapper.BuildCompleteModelMessage();

            this.deviceManager.ConnectionManager?.SubmitMessage(completeModelMessage, MessageType.CompleteModel);
        }

        /// <summary>
        /// Only removes the instrument handlers; hearingSystem still points to the old system until
        /// AttachToHearingSystem runs.
        /// </summary>
        private void DetachFromHearingSystem(Model.IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= this.OnHearingInstrumentPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= this.OnHearingInstrumentPropertyChanged;
        }

        /// <summary>
        /// The discover state itself is ignored; any idle status other than None triggers a
        /// re-attach to the current program.
        /// </summary>
        private void OnConnectionManagerDiscoverStateChanged(ConnectionManagerDiscoverState discoverState, ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            if (discoverIdleStatus != ConnectionManagerDiscoverIdleStatus.None)
            {
                AttachToCurrentProgram();
            }
        }

        /// <summary>
        /// Skips -1 and any index the connected instrument cannot hold. The program is looked up on
        /// the connected instrument, and its environment id picks the smart adjustment whose
        /// SelectedDefinition changes are watched.
        /// </summary>
        private void AttachToProgramWithIndex(int programIndex)
        {
            if (programIndex != -1)
            {
                IHearingInstrument connectedHearingInstrument = this.hearingSystem.GetConnectedHearingInstrument();

                if (this.CheckHIAndProgramIndex(connectedHearingInstrument, programIndex))
                {
                    // AllPrograms is indexed by the program index directly, so index 3 means the
                    // fourth entry.
                    IProgram currentProgram = connectedHearingInstrument.AllPrograms[programIndex];

                    currentProgram.CurrentFeatureValuesChanged += this.OnProgramCurrentFeatureValuesChanged;

                    this.smartManager.GetAdjustmentFromEnvironment(programIndex, (int)currentProgram.UnifiedEnvironmentId).PropertyChanged += OnSmartAdjustmentPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Mirror of AttachToProgramWithIndex; it must resolve the same program and adjustment to
        /// remove the handlers added there.
        /// </summary>
        private void DetachFromProgramWithIndex(int programIndex)
        {
            if (programIndex != -1)
            {
                IHearingInstrument connectedHearingInstrument = this.hearingSystem.GetConnectedHearingInstrument();

                if (this.CheckHIAndProgramIndex(connectedHearingInstrument, programIndex))
                {
                    IProgram currentProgram = connectedHearingInstrument.AllPrograms[programIndex];

                    currentProgram.CurrentFeatureValuesChanged -= this.OnProgramCurrentFeatureValuesChanged;

                    this.smartManager.GetAdjustmentFromEnvironment(programIndex, (int)currentProgram.UnifiedEnvironmentId).PropertyChanged -= OnSmartAdjustmentPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Reacts only to SelectedDefinition. The program comes from the paired instrument's
        /// selected program, and the gain and feature entries are appended to the same message so
        /// that one submission carries both.
        /// </summary>
        private void OnSmartAdjustmentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedDefinition" && this.deviceManager.ConnectionManager != null)
            {
                ModelMapper modelMapper = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                IProgram activeProgram = this.hearingSystem.GetPairedHearingInstrument().GetSelectedProgram();

                Message programMessage = modelMapper.BuildPartialProgramMessageForKey(ModelKey.ProgramSmartAdjustmentSelection, activeProgram);

                this.CreateGainAndFeatureValuesPackage(modelMapper, programMessage);

                this.deviceManager.ConnectionManager.SubmitMessage(programMessage, MessageType.PartialModel);
            }
        }

        /// <summary>
        /// Needs a non-empty program list and programIndex &lt; Count. With 4 programs, indices
        /// 0 to 3 pass. Negative values other than -1 are not rejected here.
        /// </summary>
        private bool CheckHIAndProgramIndex(IHearingInstrument hearingInstrument, int programIndex)
        {
            bool result = false;

            if (hearingInstrument != null
                && hearingInstrument.AllPrograms != null
                && hearingInstrument.AllPrograms.Count > 0
                && programIndex < hearingInstrument.AllPrograms.Count)
            {
                result = true;
            }

            return result;
        }


        /// <summary>
        /// Needs a selected program and a connection manager. It starts from an empty protocol
        /// message and fills it with the six gain and feature entries.
        /// </summary>
        private void OnProgramCurrentFeatureValuesChanged()
        {
            if (this.programManager.GetCurrentSelectedProgram() != null && this.deviceManager.ConnectionManager != null)
            {
                ModelMapper modelMapper = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                Message programMessage = this.deviceProtocol.CreateMessage();


                this.CreateGainAndFeatureValuesPackage(modelMapper, programMessage);


                this.deviceManager.ConnectionManager.SubmitMessage(programMessage, MessageType.PartialModel);
            }
        }
        /// <summary>
        /// Appends six entries to the given message through the two-argument
        /// BuildPartialModelMessageForKey. A null mapper or message adds nothing and returns
        /// quietly.
        /// </summary>
        private void CreateGainAndFeatureValuesPackage(ModelMapper modelMapper, Message modelMessage)
        {
            if (modelMapper == null || modelMessage == null)
            {
                return;
            }

            modelMapper.BuildPartialModelMessageForKey(ModelKey.Treble, modelMessage);
            modelMapper.BuildPartialModelMessageForKey(ModelKey.Bass, modelMessage);
            modelMapper.BuildPartialModelMessageForKey(ModelKey.SpeechFocus, modelMessage);
            modelMapper.BuildPartialModelMessageForKey(ModelKey.NoiseReduction, modelMessage);
            modelMapper.BuildPartialModelMessageForKey(ModelKey.WindFilter, modelMessage);
            modelMapper.BuildPartialModelMessageForKey(ModelKey.StreamerAttenuationMuted, modelMessage);
        }

        /// <summary>
        /// Fetches the program manager and subscribes to changes of the available program
        /// collection, changes to its contents, and selection changes.
        /// </summary>
        private void AttachToProgramManager()
        {
            this.programManager = MvvmCross.Platform.Mvx.GetSingleton<ProgramManager>();

            this.programManager.AvailableProgramCollectionChanged += this.OnAvailableProgramsCollectionChanged;
            this.programManager.AvailableProgramDefinitions.CollectionChanged += this.OnProgramsCollectionChanged;

            this.programManager.ProgramSelectionChanged += this.OnProgramChanged;
        }

        /// <summary>
        /// Async void: the handler runs up to three times, waiting 500 ms and then 5000 ms between
        /// tries. After the third failure it logs the exception, which goes no further.
        /// </summary>
        private async void OnProgramChanged(object sender, EventArgs e)
        {
            // The event raiser gets control back at the first await. Each retry reruns the whole
            // handler against whatever cached indices an earlier failed attempt had already
            // updated.
            try
            {
                HandleOnProgramChanged(e);
            }
            catch (Exception)
            {
                // Try again after a delay
                try
                {
                    await Task.Delay(500);
                    HandleOnProgramChanged(e);
                }
                catch (Exception)
                {
                    // Try once more after a longer delay
                    try
                    {
                        await Task.Delay(5000);
                        HandleOnProgramChanged(e);
                    }
                    catch (Exception ex3)
                    {
                        logger.Error(ex3, "Exception caught in OnProgramChanged", new object[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Called from <see cref="OnProgramChanged"/> in try-catch block.
        /// </summary>
        private void HandleOnProgramChanged(EventArgs e)
        {
            // Defaults to writing. Only WriteToHearingInstrumentEventArgs with the flag off
            // suppresses it, and then nothing is sent and the cached indices stay as they were.
            bool writeToHearingsInstrument = true;
            if (e != null && e is WriteToHearingInstrumentEventArgs)
            {
                writeToHearingsInstrument = ((WriteToHearingInstrumentEventArgs)e).WriteToHearingInstrument;
            }

            // If we are restoring the selected program, we don't want to write
            // change to the hearing instrument (it is already restored)
            if (writeToHearingsInstrument && this.deviceManager.ConnectionManager != null &&
                this.programManager.AvailableProgramDefinitions != null &&
                this.programManager.AvailableProgramDefinitions.Count > 0 &&
                this.programManager.AvailableIndexLeft < this.programManager.AvailableProgramDefinitions.Count &&
                this.programManager.AvailableIndexRight < this.programManager.AvailableProgramDefinitions.Count)
            {
                ProgramIndex? dk = this.programManager.GetCurrentSelectedProgramIndex();

                // Both available positions were checked above to fall inside
                // AvailableProgramDefinitions before they are used as list positions below.
                ModelMapper modelMapper = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                // AvailableIndexLeft and AvailableIndexRight are positions in the available list
                // and are mapped to program indices. Example: with definitions of Index 0 and 3,
                // AvailableIndexLeft 1 gives newSelectedIndexLeft 3.
                ushort newSelectedIndexLeft
                    = this.programManager.AvailableProgramDefinitions[this.programManager.AvailableIndexLeft].Index;
                ushort newSelectedIndexRight
                    = this.programManager.AvailableProgramDefinitions[this.programManager.AvailableIndexRight].Index;

                Message programMessage = this.deviceProtocol.CreateMessage();

                // Program entries are added only when either side changed. A first call always
                // enters because the cache starts at int.MinValue.
                if (newSelectedIndexLeft != this.CurrentlySelectedLeftProgramIndex ||
                    newSelectedIndexRight != this.CurrentlySelectedRightProgramIndex)
                {
                    // Program handlers exist only while both sides share one program, and the
                    // int.MinValue start fails the >= 0 test. Example: left and right were both 2
                    // and are now left 1 and right 2, so program 2 is detached and nothing is
                    // attached.
                    if (this.CurrentlySelectedLeftProgramIndex == this.CurrentlySelectedRightProgramIndex && this.CurrentlySelectedLeftProgramIndex >= 0)
                    {
                        this.DetachFromProgramWithIndex(this.CurrentlySelectedLeftProgramIndex);
                    }

                    // BuildPartialModelMessageForKey takes no index here, so the entries come from
                    // the hearing system the mapper was built on. The cache is updated alongside
                    // for the next comparison.
                    modelMapper.BuildPartialModelMessageForKey(ModelKey.SelectedProgramIndex0, programMessage);
                    this.CurrentlySelectedLeftProgramIndex = newSelectedIndexLeft;

                    modelMapper.BuildPartialModelMessageForKey(ModelKey.SelectedProgramIndex1, programMessage);
                    this.CurrentlySelectedRightProgramIndex = newSelectedIndexRight;

                    this.CreateGainAndFeatureValuesPackage(modelMapper, programMessage);

                    // Example: left and right were both 2 and are now both 5, so 2 was detached
                    // above and 5 is attached here.
                    if (this.CurrentlySelectedLeftProgramIndex == this.CurrentlySelectedRightProgramIndex && this.CurrentlySelectedLeftProgramIndex >= 0)
                    {
                        this.AttachToProgramWithIndex(this.CurrentlySelectedLeftProgramIndex);
                    }
                }

                // -1 marks no favorite. When the favorite changes, entries are added for the
                // previous id (unless it was none or unset) and for the new one, so both land in
                // this message.
                var favoriteId = (programManager.Favorite != null ? programManager.Favorite.Id : -1);
                if (favoriteId != this.CurrentlySelectedFavoriteId)
                {
                    // Reset the previous favorite
                    if (this.CurrentlySelectedFavoriteId != -1 && this.CurrentlySelectedFavoriteId != int.MinValue)
                    {
                        modelMapper.BuildPartialFavoriteMessageForKey(ModelKey.FavoriteIsSelected, this.CurrentlySelectedFavoriteId, programMessage);
                    }

                    // If we have selected a new favorite, we must set it again
                    if (favoriteId != -1)
                    {
                        modelMapper.BuildPartialFavoriteMessageForKey(ModelKey.FavoriteIsSelected, favoriteId, programMessage);
                    }

                    this.CurrentlySelectedFavoriteId = favoriteId;
                }

                // With no favorite, an entry for id 0 is added on every call, not only when the
                // favorite changes.
                if (favoriteId == -1)
                {
                    modelMapper.BuildPartialFavoriteMessageForKey(ModelKey.FavoriteIsSelected, 0, programMessage);
                }

                // Submitted on every call that passes the guard, even when neither the program nor
                // the favorite changed.
                this.deviceManager.ConnectionManager.SubmitMessage(programMessage, MessageType.PartialModel);
            }
        }

        /// <summary>
        /// Removing before adding keeps the handler from being attached twice to the same
        /// collection. It also attaches the handler if AvailableProgramDefinitions now returns a
        /// different collection.
        /// </summary>
        private void OnAvailableProgramsCollectionChanged(
            object sender,
            EventArgs e)
        {
            this.programManager.AvailableProgramDefinitions.CollectionChanged -= this.OnProgramsCollectionChanged;
            this.programManager.AvailableProgramDefinitions.CollectionChanged += this.OnProgramsCollectionChanged;
        }

        /// <summary>
        /// Any change of any kind to the available programs resends the complete model.
        /// </summary>
        private void OnProgramsCollectionChanged(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            ModelMapper modelMapper = new ModelMapper(this.hearingModel.CurrentHearingSystem);

            Message completeModelMessage = modelMapper.BuildCompleteModelMessage();

            this.deviceManager.ConnectionManager?.SubmitMessage(completeModelMessage, MessageType.CompleteModel);
        }

        /// <summary>
        /// Skipped while notifications are disabled or there is no connection manager, and unknown
        /// property names are ignored. hi is null when the sender is not a HearingInstrument; only
        /// the BatteryChargerState and Info cases read it.
        /// </summary>
        private void OnHearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs arguments)
        {
            if (!this.sendUpdateNotifications || this.deviceManager.ConnectionManager == null)
            {
                return;
            }

            HearingInstrument hi = sender as HearingInstrument;

            switch (arguments.PropertyName)
            {
                // A connection state change sends the error and connecting flags, then re-attaches
                // to the selected program once any instrument is connected.
                case "State":
                    ModelMapper modelMapper1 = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                    Message modelMessage = modelMapper1.BuildPartialModelMessageForKey(ModelKey.InError);

                    modelMapper1.BuildPartialModelMessageForKey(ModelKey.Connecting, modelMessage);

                    this.deviceManager.ConnectionManager.SubmitMessage(modelMessage, MessageType.PartialModel);

                    if (this.hearingSystem.HearingSystemFullyConnected() || this.hearingSystem.AnyConnectedHearingInstruments())
                    {
                        this.AttachToCurrentProgram();
                    }

                    break;

                // Volume changes send the attenuation with its muted flag, for the microphone here
                // and for the streamer in the next case.
                case "MicrophoneVolume":
                    ModelMapper modelMapper2 = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                    Message microphoneModelMessage = modelMapper2.BuildPartialModelMessageForKey(ModelKey.MicrophoneAttenuation);

                    modelMapper2.BuildPartialModelMessageForKey(ModelKey.MicrophoneAttenuationMuted, microphoneModelMessage);

                    this.deviceManager.ConnectionManager.SubmitMessage(microphoneModelMessage, MessageType.PartialModel);

                    break;

                case "DeviceVolume":
                    ModelMapper modelMapper3 = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                    Message deviceModelMessage = modelMapper3.BuildPartialModelMessageForKey(ModelKey.StreamerAttenuation);

                    modelMapper3.BuildPartialModelMessageForKey(ModelKey.StreamerAttenuationMuted, deviceModelMessage);

                    this.deviceManager.ConnectionManager.SubmitMessage(deviceModelMessage, MessageType.PartialModel);

                    break;

                // A battery change on either side sends the low flag and both levels together.
                case "BatteryLevel":
                    ModelMapper modelMapper4 = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                    Message batteryModelMessage = modelMapper4.BuildPartialModelMessageForKey(ModelKey.BatteryLow);

                    modelMapper4.BuildPartialModelMessageForKey(ModelKey.BatteryLevelLeft, batteryModelMessage);
                    modelMapper4.BuildPartialModelMessageForKey(ModelKey.BatteryLevelRight, batteryModelMessage);

                    this.deviceManager.ConnectionManager.SubmitMessage(batteryModelMessage, MessageType.PartialModel);

                    break;

                // Any side other than Left is reported under the right-side key.
                case "BatteryChargerState":
                    ModelMapper modelMapper5 = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                    Message chargerStateModelMessage;
                    if (hi.Side == HearingInstrumentSide.Left)
                    {
                        chargerStateModelMessage
                            = modelMapper5.BuildPartialModelMessageForKey(ModelKey.BatteryChargerStateLeft);
                    }
                    else
                    {
                        chargerStateModelMessage
                            = modelMapper5.BuildPartialModelMessageForKey(ModelKey.BatteryChargerStateRight);
                    }

                    this.deviceManager.ConnectionManager.SubmitMessage(chargerStateModelMessage, MessageType.PartialModel);

                    break;

                // GainInfo sends bass and treble only, not the other four entries of
                // CreateGainAndFeatureValuesPackage.
                case "GainInfo":
                    ModelMapper modelMapper6 = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                    Message gainInfoModelMessage = modelMapper6.BuildPartialModelMessageForKey(ModelKey.Bass);

                    modelMapper6.BuildPartialModelMessageForKey(ModelKey.Treble, gainInfoModelMessage);

                    this.deviceManager.ConnectionManager.SubmitMessage(gainInfoModelMessage, MessageType.PartialModel);

                    break;

                // Same side rule as BatteryChargerState.
                case "Info":
                    ModelMapper modelMapper7 = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                    Message infoModelMessage;
                    if (hi.Side == HearingInstrumentSide.Left)
                    {
                        infoModelMessage = modelMapper7.BuildPartialModelMessageForKey(ModelKey.ProductInfoPlatformLeft);
                    }
                    else
                    {
                        infoModelMessage = modelMapper7.BuildPartialModelMessageForKey(ModelKey.ProductInfoPlatformRight);
                    }

                    this.deviceManager.ConnectionManager.SubmitMessage(infoModelMessage, MessageType.PartialModel);
                    break;

                // Programs are included here, and the handlers are re-attached to the selected
                // program before submission.
                case "MixInState":
                    ModelMapper modelMapper8 = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                    Message mixInStateModelMessage =
                        modelMapper8.BuildPartialModelMessageForKey(ModelKey.MixInStateIndex0);

                    modelMapper8.BuildPartialModelMessageForKey(ModelKey.MixInStateIndex1, mixInStateModelMessage);
                    modelMapper8.BuildPartialModelMessageForKey(ModelKey.InCall, mixInStateModelMessage);
                    modelMapper8.BuildPartialModelMessageForKey(ModelKey.DeviceIsVisible, mixInStateModelMessage);
                    modelMapper8.BuildPartialModelMessageForKey(ModelKey.Programs, mixInStateModelMessage);

                    this.AttachToCurrentProgram();

                    this.deviceManager.ConnectionManager.SubmitMessage(mixInStateModelMessage, MessageType.PartialModel);
                    break;

                // Streaming changes are reported only through the device-visible flag.
                case "IsStreamingAudio":
                    ModelMapper modelMapper9 = new ModelMapper(this.hearingModel.CurrentHearingSystem);

                    Message deviceIsVisibleModelMessage =
                        modelMapper9.BuildPartialModelMessageForKey(ModelKey.DeviceIsVisible);

                    this.deviceManager.ConnectionManager.SubmitMessage(deviceIsVisibleModelMessage, MessageType.PartialModel);
                    break;
            }
        }

        #endregion
    }
}
