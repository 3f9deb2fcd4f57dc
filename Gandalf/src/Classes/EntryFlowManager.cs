/*
 * Decides whether the device setup flow must run, launches or restarts it, and owns the state
 * machine that drives its screens. Connection manager events start the flow at the reboot
 * instructions when no flow is running. A restart command, enabled only while no flow is active,
 * clears the completion setting and picks a start state from pairing and Android location checks.
 * Launching resets the connection manager, may forget the paired system and builds a new state
 * machine. When that machine reports the trusted bond closed, the flow is marked inactive and
 * EntryFlowCompleted is raised.
 */
using System;
using System.Threading.Tasks;
using Gandalf.Location;
using Gandalf.ViewModels;
using Gandalf.ViewModels.EntryFlow;
using Gandalf.ViewModels.EntryFlow.StateMachine;
using Common;
using Model;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using Persistence;

namespace Gandalf.Classes
{
    public class EntryFlowManager : IEntryFlowManager, IDisposable
    {
        #region Event Handlers
        public event EventHandler EntryFlowCompleted;
        #endregion

        #region event raisers
        private void OnEntryFlowCompleted()
        {
            EntryFlowCompleted.Raise(this);
        }
        #endregion

        #region Constructor
        public EntryFlowManager(IPersistenceManager persistenceManager, IConnectionManager connectionManager, IHearingModel hearingModel)
        {
	        if (persistenceManager == null)
			{
				throw new ArgumentNullException(nameof(persistenceManager));
			}
			if (connectionManager == null)
			{
				throw new ArgumentNullException(nameof(connectionManager));
			}
			if (hearingModel == null)
			{
				throw new ArgumentNullException(nameof(hearingModel));
			}

            _persistenceManager = persistenceManager;
            _connectionManager = connectionManager;
            _hearingModel = hearingModel;
            // The can-execute check blocks a restart while a flow runs; the bool argument is
            // passed on as keepPairHi.
            RestartEntryFlowCommand = new MvxCommand<bool>(
                keep =>
                {
                    RestartEntryFlow(keep);
                },
                arg => !IsEntryFlowActive);
            // Subscribes at construction, so connection events can launch the flow before any
            // caller asks; only the public Dispose removes these handlers.
            AttachEventHandlers();
        }


        #endregion
        
        #region Destructor
        /// <summary>
        /// Reaches Dispose(false), which does nothing, so handler removal happens only through the
        /// public Dispose.
        /// </summary>
        ~EntryFlowManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DetachEventHandlers();
            }
        }
        #endregion
        
        #region Properties
        public MvxCommand<bool> RestartEntryFlowCommand { get; }
        #endregion
        #region Methods



        private readonly IPersistenceManager _persistenceManager;
        private readonly IConnectionManager _connectionManager;
        private readonly IHearingModel _hearingModel;
        private EntryFlowStateMachine _stateMachine;
        private StateMachineViewModel _currentViewModel;
        private bool _appIsActive = true;


        public void OnStart()
        {
            AppIsActive = true;
        }

        public void OnSleep()
        {
            AppIsActive = false;
        }

        public void OnResume()
        {
            AppIsActive = true;
            StateMachine?.OnResume();
        }

        internal bool AppIsActive
        {
            get { return _appIsActive; }
            set { this.SetProperty(ref _appIsActive, value); }
        }

        EntryFlowStateMachine StateMachine
        {
            get { return _stateMachine; }

            // Moves the TrustedBondClosed subscription from the old machine to the new one, so a
            // replaced machine can no longer end the current flow.
            set
            {
                if (_stateMachine != null)
                {
                    _stateMachine.TrustedBondClosed -= StateMachine_TrustedBondClosed;
                }

                _stateMachine = value;
                if (_stateMachine != null)
                {
                    _stateMachine.TrustedBondClosed += StateMachine_TrustedBondClosed;
                }
            }
        }

        public bool IsEntryFlowActive { get; private set; }

        public bool UserRequestedRestart { get; set; }

        /// <summary>
        /// Stores the caller's view model for the next launch, then returns true outside demo mode
        /// when the flow was never completed or no hearing system is configured. Example: not demo,
        /// completed, configuration None gives true; not demo, completed and configured gives
        /// false; demo mode always gives false.
        /// </summary>
        public bool ShouldStartEntryFlow(StateMachineViewModel currentViewModel)
        {
            _currentViewModel = currentViewModel;
            bool entryFlowHasBeenCompleted = _persistenceManager.GetUserSettingAsBool(@"settings.entry.flow.completed");
            bool hasActiveHearingModel = _hearingModel.LiveHearingSystem.GetHearingSystemConfiguration() != HearingSystemConfiguration.None;
            return !_hearingModel.DemoMode && (!entryFlowHasBeenCompleted || !hasActiveHearingModel);
        }

        private void StateMachine_TrustedBondClosed(object sender, EventArgs e)
        {
            this.IsEntryFlowActive = false;
            this.OnEntryFlowCompleted();
        }

        private void ShowViewModelInvoker(Type modelType, object argumentObject)
        {
            NavigationHelper.ShowViewModel(modelType, argumentObject);
        }

        private void AttachEventHandlers()
        {
            _connectionManager.DiscoverStateChanged += ConnectionManager_DiscoverStateChanged;
            _connectionManager.TrustedBondRequired += ConnectionManager_TrustedBondRequired;
        }

        private void DetachEventHandlers()
        {
            _connectionManager.DiscoverStateChanged -= ConnectionManager_DiscoverStateChanged;
            _connectionManager.TrustedBondRequired -= ConnectionManager_TrustedBondRequired;
        }

        /// <summary>
        /// Starts at the reboot instructions while keeping the paired system, and ignores the
        /// request if a flow is already running.
        /// </summary>
        private void ConnectionManager_TrustedBondRequired()
        {
            if (!IsEntryFlowActive)
            {
                LaunchEntryFlow(EntryFlowStateEnum.RebootInstructions, true);
            }
        }

        /// <summary>
        /// Only the IdleEnded discovery state starts the flow, without keeping the pairing; the
        /// idle status argument is not read.
        /// </summary>
        private void ConnectionManager_DiscoverStateChanged(
            ConnectionManagerDiscoverState discoverState, ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            if (!IsEntryFlowActive && discoverState == ConnectionManagerDiscoverState.IdleEnded)
            {
                LaunchEntryFlow(EntryFlowStateEnum.RebootInstructions);
            }
        }

        /// <summary>
        /// Marks the flow active first, so events and the restart command are blocked during the
        /// awaited reset. Demo mode only resumes discovery. Otherwise the connection manager is
        /// reset; if that throws, the active flag is cleared and the exception rethrown, so a later
        /// attempt can start. The paired system is forgotten only when discovery has not reached
        /// IdleEnded and keepPairHi is false. The state machine is created last, with the view
        /// model stored by ShouldStartEntryFlow.
        /// </summary>
        public async Task LaunchEntryFlow(FlowStateEnum initialState, bool keepPairHi=false)
        {
            this.IsEntryFlowActive = true;
            SetFirstRunOfApplication();

            if (DemoModeHelper.IsInDemoMode)
            {
                _connectionManager.ResumeDiscovery();
            }
            else
            {
                try
                {
                    await _connectionManager.Reset(true, true);
                }
                catch
                {
                    this.IsEntryFlowActive = false;
                    throw;
                }
                if (_connectionManager.DiscoverState != ConnectionManagerDiscoverState.IdleEnded)
                {
                    if (!keepPairHi)
                    {
                        _connectionManager.ForgetSystem(false);
                    }
                }
            }

            StateMachine = new EntryFlowStateMachine(ShowViewModelInvoker, _currentViewModel, initialState, _connectionManager);
        }

        /// <summary>
        /// Picks the start state after the reset: reboot instructions plus a discovery attempt when
        /// instruments are paired at OS level, otherwise pair scanning after clearing trusted bond
        /// data. On Android, a missing location permission or disabled geolocation overrides either
        /// choice with the start state.
        /// </summary>
        private async Task RestartEntryFlow(bool keepPairHi = false)
        {
            UserRequestedRestart = false;
            _persistenceManager.EntryFlowCompleted(false);
            await _connectionManager.Reset(true, true);

            FlowStateEnum stateToStart = EntryFlowStateEnum.PairScanning;
            if (_connectionManager.AnyHearingInstrumentsPairedAtOSLevel())
            {
                _connectionManager.TriggerDiscoveryAttempt(false);
                stateToStart = EntryFlowStateEnum.RebootInstructions;
            }
            else
            {
                _connectionManager.ClearTrustedBondInformation();
            }

            var permissionManager = Mvx.GetSingleton<IPermissionManager>();
            var locationManager = Mvx.GetSingleton<ILocationManager>();

            if (CrossDeviceInfo.Current.Platform == Platform.Android)
            {
                if (!permissionManager.LocationPermissionIsGranted || !locationManager.IsGeolocationEnabled)
                {
                    stateToStart = FlowStateEnum.Start;
                }
            }

            await LaunchEntryFlow(stateToStart, keepPairHi);
        }

        #region Private methods
        /// <summary>
        /// Sets the first-run user setting to true on every launch.
        /// </summary>
        void SetFirstRunOfApplication()
        {
            _persistenceManager.SetUserSetting("splash.is.first.time.application.run", true);
        }
        #endregion
        #endregion
    }
}
