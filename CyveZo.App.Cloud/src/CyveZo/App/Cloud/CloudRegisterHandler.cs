/*
 * Tracks whether the app is registered with the cloud and starts a registration when network,
 * hearing-instrument or handle changes allow one. Network status events and instrument property
 * changes both lead to RegisterIfPossible. That method takes an async lock, checks a series of
 * gates in CanCallRegister and runs the manager's registration. It moves _currentState through
 * NotRegistered, Registering and Registered, and notifies every cloud base of the outcome. Once
 * registered, and again when the network status changes, it asks each cloud base to process its
 * queued offline actions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cloud.Extensions;
using Common;
using Common.ErrorHandling;
using Common.Logging;
using Model;
using Model.Configuration;
using Persistence;

namespace Cloud
{
    internal class CloudRegisterHandler : CloudBase
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudRegisterHandler>();

        /// <summary>
        /// Set on the first ReInitialize so the event handlers are attached only once, however
        /// often re-initialization happens.
        /// </summary>
        private bool _followingInit;

        /// <summary>
        /// Set when a new fitting or an unknown instrument is found, and cleared only by a
        /// successful registration; it demands a fully connected system.
        /// </summary>
        private bool _forceFullRegistration;
        private readonly AsyncLock _lock;
        /// <summary>
        /// Any value other than NotRegistered blocks a new registration attempt; NotRegistered is
        /// the value that allows one.
        /// </summary>
        internal CloudManagerRegistrationState _currentState;

        internal CloudRegisterHandler(CloudManager manager) : base(manager)
        {
            _lock = new AsyncLock();
        }


        internal override void ReInitialize()
        {
            base.ReInitialize();
            Logger.Info("ReInititializing {0}", _followingInit);
            _currentState = CloudManagerRegistrationState.NotRegistered;

            // Later re-initializations only reset the state, so handlers never pile up on the same
            // events.
            if (!_followingInit)
            {
                _followingInit = true;
                _manager.NetworkMonitor.StatusChanged += NetworkMonitor_StatusChanged;

                // Only instruments present at the first initialization are subscribed.
                foreach (var hi in HearingModel.LiveHearingSystem.HearingInstruments)
                {
                    hi.PropertyChanged += Hi_PropertyChanged;
                }
            }
        }

        private void Hi_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A connection-state change or the end of an RFT application may now let registration
            // proceed; the returned task isn't awaited.
            if (e.PropertyName == nameof(IHearingInstrument.State) || e.PropertyName == nameof(IHearingInstrument.ApplyingRemoteFineTuningPackage))
            {
                RegisterIfPossible();
            }
        }

        private void NetworkMonitor_StatusChanged(object sender, EventArgs e)
        {
            // Queued actions are flushed first, which only happens while still registered with
            // network; then a new registration is tried.
            ProcessAllActionQueueOnCloudBases();
            RegisterIfPossible();
        }

        private void ProcessAllActionQueueOnCloudBases()
        {
            if (_manager.NetworkMonitor.IsNetworkAvailable && _currentState == CloudManagerRegistrationState.Registered)
            {
                _manager._cloudBases.ForEach(cb =>
                {
                    // Each base is processed in its own try, so one failing queue is logged and
                    // the remaining bases still run.
                    try
                    {
                        Logger.Debug("Processing Actions on {0}", cb.GetType().Name);
                        cb.ProcessActions();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Error Processing Action Queue on {0}", cb.GetType().Name);
                    }
                });
            }
        }

        /// <summary>
        /// True when a full registration was forced or the app isn't registered yet;
        /// CanCallRegister then waits for the whole hearing system to be connected.
        /// </summary>
        private bool RequireFullSystemConnected => _forceFullRegistration || !IsRegistered;

        private void AdjustRegistrationStateBasedOnEvents()
        {
            foreach (var hi in HearingModel.LiveHearingSystem.GetConnectedHearingInstruments())
            {
                // A LastFittedId differing from the persisted one means the instruments were
                // refitted, so a full re-registration is forced.
                if (hi.LastFittedId != PersistenceManager.GetLastFittedId(Configuration, hi.Info.HIID))
                {
                    Logger.Info("New fitting and we need the entire system to be reconnected");
                    _forceFullRegistration = true;
                    _currentState = CloudManagerRegistrationState.NotRegistered;
                }

                // A connected instrument that the cloud register doesn't know by HIID was newly
                // paired and also forces a full registration.
                if (!_manager._cloudRegister.IsHearingInstrumentKnown(hi.Info.HIID))
                {
                    Logger.Info("New instrument was paired in - new registration and we need the entire system");
                    _forceFullRegistration = true;
                    _currentState = CloudManagerRegistrationState.NotRegistered;
                }
            }

            // Handle changes only reset the state and don't force a full system. With no
            // registration info, the null-conditional gives null, which differs from any non-null
            // persisted handle and so resets the state.
            if (_manager.CurrentRegistrationInfo?.DeviceInfo.PNSHandle != PersistenceManager.GetPNSHandle(Configuration))
            {
                Logger.Info("PNS Handle was changed so we need a new registration");
                _currentState = CloudManagerRegistrationState.NotRegistered;
            }

            // Changing either the VoIP handle or the VoIP enabled flag requires a new
            // registration.
            if (_manager.CurrentRegistrationInfo?.DeviceInfo.VOIPPNSHandle != PersistenceManager.GetVoIPHandle(Configuration) ||
                _manager.CurrentRegistrationInfo?.DeviceInfo.IsVOIPNotificationEnabled != PersistenceManager.GetVoIPEnabled(Configuration))
            {
                Logger.Info("PNS Handle was changed so we need a new registration");
                _currentState = CloudManagerRegistrationState.NotRegistered;
            }
        }

        private bool CanCallRegister()
        {
            if (_manager.CurrentRegistrationInfo == null)
            {
                Logger.Debug("Current registration info isn't set yet");
                return false;
            }

            // Some instruments do not support LastFittedId, we must wait untill it is not zero otherwise it will cause an unnecessary registration loop
            if (HearingModel.CurrentHearingSystem.GetPairedHearingInstruments().Any(hi => hi.LastFittedId == 0))
            {
                Logger.Debug("Invalid Last fitted Id");
                return false;
            }

            if (HearingModel.DemoMode)
            {
                Logger.Debug("Demo mode");
                return false;
            }

            // We do not wan't to register until RFT is completely applied.
            if (HearingModel.LiveHearingSystem.GetConnectedHearingInstruments().Any(hi => hi.ApplyingRemoteFineTuningPackage))
            {
                Logger.Debug("Applying RFT packages");
                return false;
            }

            // Runs after the cheap gates, so a pending event can turn a Registered state back into
            // NotRegistered before the state check below.
            AdjustRegistrationStateBasedOnEvents();
            if (_currentState != CloudManagerRegistrationState.NotRegistered)
            {
                Logger.Debug("State is {0} and can only continue if it is {1}", _currentState, CloudManagerRegistrationState.NotRegistered);
                return false;
            }

            if (!_manager.NetworkMonitor.IsNetworkAvailable)
            {
                Logger.Debug("No internet");
                return false;
            }

            // Despite its name, this holds RequireFullSystemConnected: false means one connected
            // instrument suffices, true means the whole system must be connected.
            var canRegsiterWithoutBeingFullSystem = RequireFullSystemConnected;

            Logger.Debug("Requires full HI system = {0}", canRegsiterWithoutBeingFullSystem);
            // With no full system required, registration still needs at least one instrument that
            // isn't Disconnected.
            if (!canRegsiterWithoutBeingFullSystem)
            {
                if (HearingModel.LiveHearingSystem.HearingInstruments.All(hi => hi.State == HearingInstrumentState.Disconnected))
                {
                    Logger.Debug("No instruments are connected");
                    return false;
                }
            }

            // For example, a first registration of a binaural pair with only the right instrument
            // connected stops here until the left one connects too.
            if (canRegsiterWithoutBeingFullSystem && !HearingModel.LiveHearingSystem.HearingSystemFullyConnected())
            {
                Logger.Debug("System isn't fully connected and it is required");
                return false;
            }

            Logger.Debug("Ready to start registering");
            return true;
        }

        internal async Task RegisterIfPossible(AsyncLock locker = null)
        {
            // A caller can pass its own lock to share serialization with other work; otherwise the
            // handler's lock ensures only one check-and-register runs at a time.
            using (await (locker ?? _lock).LockAsync())
            {
                AdjustRegistrationStateBasedOnEvents();
                if (CanCallRegister())
                {
                    try
                    {
                        // Setting Registering before the await keeps any later attempt from
                        // passing the NotRegistered gate while this registration is in flight.
                        _currentState = CloudManagerRegistrationState.Registering;
                        Logger.Info("Will register");
                        _manager._cloudBases.ForEach(e=>e.CloudRegistering());
                        if (await _manager._cloudRegister.PerformRegistration())
                        {
                            Logger.Info("Registered");
                            _forceFullRegistration = false;
                            // The state must be Registered before the next call, because the queue
                            // flush only runs in that state.
                            _currentState = CloudManagerRegistrationState.Registered;
                            ProcessAllActionQueueOnCloudBases();
                            _manager._cloudBases.ForEach(e => e.CloudRegistrated());
                        }
                        else
                        {
                            Logger.Info("Did not register");
                            _currentState = CloudManagerRegistrationState.NotRegistered;
                            _manager._cloudBases.ForEach(e => e.CloudNotRegistered());
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Failed registration");
                        HandleServiceException(ex);
                        // Whether registration returns false or throws, the state returns to
                        // NotRegistered, so the next triggering event can try again.
                        _currentState = CloudManagerRegistrationState.NotRegistered;
                        _manager._cloudBases.ForEach(e => e.CloudNotRegistered());
                    }
                }
            }
        }

        private static void HandleServiceException(Exception ex)
        {
            // Only a ServiceException wrapped as the inner exception is expanded; it adds the HTTP
            // status code and each error key and value to the log.
            if (ex?.InnerException is CyveZo.XPlatform.Helpers.ServiceException serviceException)
            {
                Logger.Error("Http status code : {0}", serviceException.StatusCode);
                foreach (var error in serviceException.Errors)
                {
                    Logger.Error("{0} : {1}", error.Key, error.Value);
                }
            }
        }

        internal override void ConsentChanging()
        {
            base.ConsentChanging();
            // A consent change always drops the state to NotRegistered, so the next
            // RegisterIfPossible that passes its gates registers again.
            _currentState = CloudManagerRegistrationState.NotRegistered;
        }
    }
}
