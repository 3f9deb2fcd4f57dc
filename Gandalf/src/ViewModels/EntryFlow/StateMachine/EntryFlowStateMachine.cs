/*
 * Runs the entry flow as a state machine. HandleEvent stores the sending view model and routes the
 * event to one handler per event kind. Each handler picks a target state from the current state,
 * the connection manager's pairing, discovery and trusted-bond status and the stored settings,
 * then calls PerformTransition, or returns false so the miss is logged. Initialize must have
 * resolved the four services before OnResume or any handler runs. Terminate and Demo raise
 * TrustedBondClosed, and several exits end the flow in demo mode. SupportingModelTypeForState maps
 * each state to the view model type shown for it.
 */
using System;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.Extensions;
using Gandalf.Location;
using Gandalf.StateMachine;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Platform;
using Persistence;
using Plugin.DeviceInfo.Abstractions;
using Plugin.DeviceInfo;
using Model;

namespace Gandalf.ViewModels.EntryFlow.StateMachine
{
    public class EntryFlowStateMachine : RootStateMachine
    {
        private static readonly ILogger logger =  LogProvider.LogManager.GetLogger<EntryFlowStateMachine>();
        private IPersistenceManager _persistenceManager;
        /// <summary>
        /// Last view model passed to HandleEvent; OnResume sends it along with the Auto event it
        /// raises.
        /// </summary>
        private StateMachineViewModel _currentViewModel;
        private IHearingModel _hearingModel;
        private IPermissionManager _permissionManager;
        private ILocationManager _locationManager;
       
        /// <summary>
        /// Raised at the start of every Terminate and Demo event, whether or not a transition
        /// follows.
        /// </summary>
        public event EventHandler TrustedBondClosed;
        /// <summary>
        /// Raised with true at the end of OnResume, except when the locked-in instrument check
        /// returns early.
        /// </summary>
        public event EventHandler<bool> AppStateChanged;

        public EntryFlowStateMachine(Action<Type, object> modelInvoker, StateMachineViewModel model,
            FlowStateEnum currentState, IConnectionManager connectionManager)
            : base(modelInvoker, model, currentState, connectionManager)
        {
        }

        /// <summary>
        /// These fields are null until this runs, and OnResume, ShouldShowScanningViewModel and
        /// several handlers dereference them.
        /// </summary>
        protected override void Initialize()
        {
            this._hearingModel = Mvx.GetSingleton<IHearingModel>();
            this._persistenceManager = Mvx.GetSingleton<IPersistenceManager>();
            this._permissionManager = Mvx.GetSingleton<IPermissionManager>();
            this._locationManager = Mvx.GetSingleton<ILocationManager>();
        }

        /// <summary>
        /// Also called from OnRetryEvent in Welcome. From Welcome or ShowPair, an OS-level pairing
        /// raises Auto, which OnAutoEvent turns into a move to RebootInstructions.
        /// </summary>
        public void OnResume()
        {
            if (_persistenceManager.UsesLockedInInstrument())
            {
                // Do not attempt to pair if the app is in a locked state where only one instrument
                // is supported and it is currently already connected at the OS level
                return;
            }

            if (this.CurrentState == EntryFlowStateEnum.Welcome
                    || this.CurrentState == EntryFlowStateEnum.ShowPair)
            {
                if (ConnectionManager.AnyHearingInstrumentsPairedAtOSLevel())
                {
                    this.HandleEvent(EntryFlowEventEnum.Auto, this._currentViewModel);
                }
            }
            AppStateChanged?.Invoke(this, true);
        }

        /// <summary>
        /// Each event kind is checked against its handler in turn; handled keeps the result of the
        /// handler that ran. Fail, Pair, Demo and Completed always report handled, so they are
        /// never logged, even when they make no transition.
        /// </summary>
        public override void HandleEvent(FlowEventEnum evnt, StateMachineViewModel sourceModel)
        {
            bool handled = false;

            // keep track of current viewModel
            this._currentViewModel = sourceModel;

            // handle regular events based on trigger states
            if (evnt == FlowEventEnum.Initialize)
                handled = OnInitializeEvent(currentState, sourceModel);

            if (evnt == FlowEventEnum.Terminate)
                handled = OnTerminateEvent(currentState, sourceModel);

            if (evnt == EntryFlowEventEnum.Ok)
                handled = OnOkEvent(currentState);

            if (evnt == EntryFlowEventEnum.Prev)
                handled = OnPrevEvent(currentState, sourceModel);

            if (evnt == EntryFlowEventEnum.Next)
                handled = OnNextEvent(currentState, sourceModel);

            if (evnt == EntryFlowEventEnum.Fail)
                handled = OnFailEvent(currentState, sourceModel);

            if (evnt == EntryFlowEventEnum.Retry)
                handled = OnRetryEvent(currentState, sourceModel);

            if (evnt == EntryFlowEventEnum.Auto)
                handled = OnAutoEvent(currentState, sourceModel);

            if (evnt == EntryFlowEventEnum.Pair)
                handled = OnPairEvent(currentState, sourceModel);

            if (evnt == EntryFlowEventEnum.Demo)
                handled = OnDemoEvent(currentState, sourceModel);

            if (evnt == EntryFlowEventEnum.Completed)
                handled = OnCompletedEvent(currentState, sourceModel);

            if (!handled)
                logger.Warn(
                    "EntryFlowStateMachine transition warning: No transition found from state: \"{0}\" on event  \"{1}\"",
                    currentState.displayValue, evnt.displayValue);
        }

        /// <summary>
        /// True only when scan discovery is enabled and no hearing instrument is paired at OS
        /// level; this depends on runtime state, not on the state-to-model map.
        /// </summary>
        private bool ShouldShowScanningViewModel
        {
            get
            {
                if (_persistenceManager.UseScanForDiscovery() && !ConnectionManager.AnyHearingInstrumentsPairedAtOSLevel())
                {
                    // This is determined at runtime so we cannot decide upon it via overiding the SupportingModelTypeForState
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// The branch order is the priority. On Android, a missing location permission or disabled
        /// geolocation sends any state to PermissionRequest first. Next comes scanning from Start,
        /// then PairScanning re-entering itself, then the plain Start choices, then
        /// RebootInstructions. For example, Start on iOS with scanning off, the tracking setting
        /// false and nothing paired goes to GetUserTrackingDetails.
        /// </summary>
        private bool OnInitializeEvent(FlowStateEnum state, StateMachineViewModel sourceModel)
        {
            // Check if platform type is android and permissions and gps enabled
            if (CrossDeviceInfo.Current.Platform == Platform.Android &&
                (!_permissionManager.LocationPermissionIsGranted || !_locationManager.IsGeolocationEnabled))
            {
                PerformTransition(state, EntryFlowStateEnum.PermissionRequest, FlowEventEnum.Initialize, sourceModel);
            }
            else if (ShouldShowScanningViewModel && state == FlowStateEnum.Start)
            {
                // If discovery is suspended while a trusted-bond phase is under way or discovery
                // idled with an error, the scanning screen is skipped and the trusted-bond rules
                // pick the next step.
                if (ConnectionManager.DiscoverySuspended() && (ConnectionManager.TrustedBondPhase != ConnectionManagerTrustedBondPhase.None || ConnectionManager.DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.Error))
                {
                    NavigateBasedOnTrustedBond(state, sourceModel);
                }
                else
                {
                    PerformTransition(state, EntryFlowStateEnum.PairScanning, FlowEventEnum.Initialize, sourceModel);
                }
            }
            else if (state == EntryFlowStateEnum.PairScanning)
            {
                // Initialize while already scanning transitions PairScanning to itself.
                PerformTransition(state, EntryFlowStateEnum.PairScanning, FlowEventEnum.Initialize, sourceModel);
            }
            else if (state == FlowStateEnum.Start)
            {
                // When the tracking setting reads false, the tracking screen comes first. After
                // that, an existing OS-level pairing goes to the reboot instructions, and no
                // pairing goes to Welcome.
                if (!_persistenceManager.GetUserSettingAsBool("settings.entry.flow.usertracking"))
                    PerformTransition(state, EntryFlowStateEnum.GetUserTrackingDetails, FlowEventEnum.Initialize,
                        sourceModel);
                else if (ConnectionManager.AnyHearingInstrumentsPairedAtOSLevel())
                    PerformTransition(state, EntryFlowStateEnum.RebootInstructions, FlowEventEnum.Initialize,
                        sourceModel);
                else
                    PerformTransition(state, EntryFlowStateEnum.Welcome, FlowEventEnum.Initialize, sourceModel);
            }
            else if (state == EntryFlowStateEnum.RebootInstructions)
            {
                NavigateBasedOnTrustedBond(state, sourceModel);
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// TrustedBondClosed fires before the state check, so it is raised even when this returns
        /// false. From Connecting or Done, a supported hearing system ends the flow normally and
        /// marks entry completed only when the bond phase is Done. Anything else, including a null
        /// descriptor through the null-conditional check, ends in demo mode.
        /// </summary>
        private bool OnTerminateEvent(FlowStateEnum state, StateMachineViewModel sourceModel)
        {
            this.OnTrustedBondClosed();

            // Note:
            //   For compatibility reasons, if we terminate the flow from the done view model,
            //   we need to fall back to old navigation. This can be handled later.
            if ((state == EntryFlowStateEnum.Connecting) || (state == EntryFlowStateEnum.Done))
            {
                if (this.ConnectionManager.HearingSystemDescriptor?.HearingSystemSupportedStatus == HearingSystemSupportedStatus.Supported)
                {
                    if (this.ConnectionManager.TrustedBondPhase == ConnectionManagerTrustedBondPhase.Done)
                    {
                        _persistenceManager.EntryFlowCompleted(true);
                    }

                    // The close step is passed to PerformTransition as a callback rather than run
                    // here.
                    PerformTransition(state, FlowStateEnum.End, FlowEventEnum.Terminate, sourceModel, () =>
                    {
                        if (sourceModel is ICloseable closeable)
                        {
                            closeable.Close();
                        }
                    });
                }
                else
                {
                    PerformTransition(state, FlowStateEnum.End, FlowEventEnum.Terminate, sourceModel, () =>
                    {
                        if (sourceModel is ICloseable closeable)
                        {
                            closeable.Close();
                        }

                        this.SetInDemoMode();
                    });
                }
            }
            else if (   (state == EntryFlowStateEnum.Welcome)
                     || (state == EntryFlowStateEnum.PairScanning)
                     || (state == EntryFlowStateEnum.Compatibility))
            {
                // Leaving from Welcome, scanning or the compatibility screen always ends the flow
                // in demo mode.
                PerformTransition(state, FlowStateEnum.End, FlowEventEnum.Terminate, sourceModel, () =>
                {
                    if (sourceModel is ICloseable closeable)
                    {
                        closeable.Close();
                    }

                    this.SetInDemoMode();
                });
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Valid from every state: it always ends the flow with a Terminate transition, closes the
        /// source model and switches to demo mode.
        /// </summary>
        private bool OnDemoEvent(FlowStateEnum currentState, StateMachineViewModel sourceModel)
        {
            this.OnTrustedBondClosed();
            
            PerformTransition(currentState, FlowStateEnum.End, FlowEventEnum.Terminate, sourceModel, () =>
            {
                if (sourceModel is ICloseable closeable)
                {
                    closeable.Close();
                }

                this.SetInDemoMode();
            });

            return true;
        }

        /// <summary>
        /// On Android this makes no transition but still reports handled, so nothing is logged.
        /// </summary>
        private bool OnPairEvent(FlowStateEnum state, StateMachineViewModel sourceModel)
        {
            //do not skip show pair state if on iOS platform
            if (CrossDeviceInfo.Current.Platform != Platform.Android)
            {
                PerformTransition(state, EntryFlowStateEnum.ShowPair, EntryFlowEventEnum.Pair, sourceModel);
            }
            return true;
        }


        /// <summary>
        /// From any state, a Completed event jumps straight to Connecting.
        /// </summary>
        private bool OnCompletedEvent(FlowStateEnum state, StateMachineViewModel sourceModel)
        {
            PerformTransition(state, EntryFlowStateEnum.Connecting, EntryFlowEventEnum.Next, sourceModel);
            return true;
        }


        /// <summary>
        /// Makes no transition. It only reports Ok as handled in Reboot, so Ok there is silently
        /// accepted and logged as a warning elsewhere.
        /// </summary>
        private bool OnOkEvent(FlowStateEnum state)
        {
            return state == EntryFlowStateEnum.Reboot;
        }

        /// <summary>
        /// Forward chain: tracking, then Welcome or RebootInstructions, then Reboot, Connecting and
        /// Done. In the pairing states, ShowPair with nothing paired goes to PairScanning, and
        /// PairScanning always goes to RebootInstructions.
        /// </summary>
        private bool OnNextEvent(FlowStateEnum state, StateMachineViewModel sourceModel)
        {
            if (state == EntryFlowStateEnum.PairPrepare
                || state == EntryFlowStateEnum.ShowPair
                || state == EntryFlowStateEnum.PermissionRequest
                || state == EntryFlowStateEnum.PairScanning
                )
            {
                // PairScanning always moves on to the reboot instructions, so Next from scanning
                // never loops back into scanning.
                if (ConnectionManager.AnyHearingInstrumentsPairedAtOSLevel()
                    || state == EntryFlowStateEnum.PairScanning)
                    PerformTransition(state, EntryFlowStateEnum.RebootInstructions, FlowEventEnum.Initialize,
                        sourceModel);
                else
                    PerformTransition(state, EntryFlowStateEnum.PairScanning, EntryFlowEventEnum.Next, sourceModel);
            }
            else if (state == EntryFlowStateEnum.GetUserTrackingDetails)
            {
                PerformTransition(state,
                    ConnectionManager.AnyHearingInstrumentsPairedAtOSLevel()
                        ? EntryFlowStateEnum.RebootInstructions
                        : EntryFlowStateEnum.Welcome, FlowEventEnum.Initialize, sourceModel);
            }
            else if (state == EntryFlowStateEnum.Welcome)
            {
                NavigateBasedOnTrustedBond(state, sourceModel);
            }
            else if (state == EntryFlowStateEnum.RebootInstructions)
            {
                PerformTransition(state, EntryFlowStateEnum.Reboot, EntryFlowEventEnum.Next, sourceModel);
            }
            else if (state == EntryFlowStateEnum.Reboot)
            {
                PerformTransition(state, EntryFlowStateEnum.Connecting, EntryFlowEventEnum.Next, sourceModel);
            }
            else if (state == EntryFlowStateEnum.Connecting)
            {
                PerformTransition(state, EntryFlowStateEnum.Done, EntryFlowEventEnum.Next, sourceModel);
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Back chain Connecting to Reboot to Prepare to Welcome; Prev in any other state is
        /// unhandled and logged.
        /// </summary>
        private bool OnPrevEvent(FlowStateEnum state, StateMachineViewModel sourceModel)
        {
            if (state == EntryFlowStateEnum.Prepare)
            {
                PerformTransition(state, EntryFlowStateEnum.Welcome, EntryFlowEventEnum.Prev, sourceModel);
            }
            else if (state == EntryFlowStateEnum.Reboot)
            {
                PerformTransition(state, EntryFlowStateEnum.Prepare, EntryFlowEventEnum.Prev, sourceModel);
            }
            else if (state == EntryFlowStateEnum.Connecting)
            {
                PerformTransition(state, EntryFlowStateEnum.Reboot, EntryFlowEventEnum.Prev, sourceModel);
            }
            else
                return false;

            return true;
        }

        private void SetInDemoMode()
        {
            _hearingModel.DemoMode = true;
        }

        private bool OnNoEvent(FlowStateEnum state, StateMachineViewModel sourceModel)
        {
            return false;
        }
        
        /// <summary>
        /// Goes to Compatibility from Connecting or PairScanning, or in any state whose hearing
        /// system reports UnSupported or Demo. The descriptor is read only when the state is
        /// neither of those two. In all other cases nothing moves, yet the event still counts as
        /// handled.
        /// </summary>
        private bool OnFailEvent(FlowStateEnum state, StateMachineViewModel sourceModel)
        {
            if (state == EntryFlowStateEnum.Connecting 
                    || state == EntryFlowStateEnum.PairScanning
                    || this.ConnectionManager.HearingSystemDescriptor.HearingSystemSupportedStatus == HearingSystemSupportedStatus.UnSupported 
                    || this.ConnectionManager.HearingSystemDescriptor.HearingSystemSupportedStatus == HearingSystemSupportedStatus.Demo)
            {
                PerformTransition(state, EntryFlowStateEnum.Compatibility, EntryFlowEventEnum.Fail, sourceModel);
            }

            return true;
        }

        /// <summary>
        /// Reboot goes back to the instructions. The prompt states only refresh their view model
        /// when it is an EntryFlowViewModel. Welcome re-runs OnResume, which may raise Auto.
        /// </summary>
        private bool OnRetryEvent(FlowStateEnum state, StateMachineViewModel sourceModel)
        {
            if (state == EntryFlowStateEnum.Reboot)
            {

                PerformTransition(state, EntryFlowStateEnum.RebootInstructions, EntryFlowEventEnum.Next, sourceModel);
            }
            else if (state == EntryFlowStateEnum.RebootInstructions 
                     || state == EntryFlowStateEnum.Connecting
                     || state == EntryFlowStateEnum.PairScanning)
            {
                // blast away any local transitions from prompt state,
                // but don't leave for the next state yet
                (sourceModel as EntryFlowViewModel)?.Refresh();
            }
            else if (state == EntryFlowStateEnum.Welcome)
            {
                // try producing any local transitions
                this.OnResume();
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Welcome or ShowPair advance to RebootInstructions. In RebootInstructions, the
        /// instruments are rebooted when out of bond range, or when a trusted bond is required and
        /// discovery idled without error; every other case goes to Connecting. For example, bond
        /// required with an idle error leads to Connecting.
        /// </summary>
        private bool OnAutoEvent(FlowStateEnum state, StateMachineViewModel sourceModel)
        {
            if (state == EntryFlowStateEnum.Welcome || state == EntryFlowStateEnum.ShowPair)
                PerformTransition(state, EntryFlowStateEnum.RebootInstructions, EntryFlowEventEnum.Next, sourceModel);
            else if (state == EntryFlowStateEnum.RebootInstructions) // Reboot the instruments
            {
                if (ConnectionManager.TrustedBondPhase == ConnectionManagerTrustedBondPhase.OutOfBondRange
                    || (ConnectionManager.HearingSystemDescriptor.TrustedBondRequired
                        && ConnectionManager.DiscoverIdleStatus != ConnectionManagerDiscoverIdleStatus.Error))
                    PerformTransition(state, EntryFlowStateEnum.Reboot, EntryFlowEventEnum.Next, sourceModel);
                else if (ConnectionManager.DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.Error)
                    PerformTransition(state, EntryFlowStateEnum.Connecting, EntryFlowEventEnum.Next, sourceModel);
                else
                    PerformTransition(state, EntryFlowStateEnum.Connecting, EntryFlowEventEnum.Next, sourceModel);
            }
            else if (state == EntryFlowStateEnum.Reboot)
            {
                PerformTransition(state, EntryFlowStateEnum.Connecting, EntryFlowEventEnum.Next, sourceModel);
            }
            else if (state == EntryFlowStateEnum.Connecting)
            {
                NavigateBasedOnTrustedBond(state, sourceModel);
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Only a required trusted bond in the RequestTooSlow phase returns to RebootInstructions;
        /// both remaining branches go to Connecting.
        /// </summary>
        private void NavigateBasedOnTrustedBond(FlowStateEnum state, StateMachineViewModel sourceModel)
        {
            if (this.ConnectionManager.HearingSystemDescriptor.TrustedBondRequired
                && ConnectionManager.TrustedBondPhase == ConnectionManagerTrustedBondPhase.RequestTooSlow)
            {
                PerformTransition(state, EntryFlowStateEnum.RebootInstructions, EntryFlowEventEnum.Next,
                    sourceModel);
            }
            else if (ConnectionManager.DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.Error)
            {
                PerformTransition(state, EntryFlowStateEnum.Connecting, EntryFlowEventEnum.Next, sourceModel);
            }
            else
            {
                PerformTransition(state, EntryFlowStateEnum.Connecting, EntryFlowEventEnum.Next, sourceModel);
            }
        }

        /// <summary>
        /// ShowPair reuses the welcome view model. States with no entry, such as Start and End,
        /// yield null.
        /// </summary>
        public override Type SupportingModelTypeForState(FlowStateEnum state)
        {
            // models used in this flow
            if (state == EntryFlowStateEnum.PermissionRequest)
                return typeof(EntryFlowPermissionRequestViewModel);
            if(state == EntryFlowStateEnum.PairScanning)
                return typeof(PairingFlowScanOverviewViewModel);
            if (state == EntryFlowStateEnum.GetUserTrackingDetails)
                return typeof(EntryFlowTrackingUserDetails);
            if (state == EntryFlowStateEnum.Welcome)
                return typeof(EntryFlowWelcomeViewModel);
            if (state == EntryFlowStateEnum.Prepare)
                return typeof(EntryFlowPrepareViewModel);
            if (state == EntryFlowStateEnum.RebootInstructions)
                return typeof(EntryFlowRebootInstructionsViewModel);
            if (state == EntryFlowStateEnum.Reboot)
                return typeof(EntryFlowRebootViewModel);
            if (state == EntryFlowStateEnum.Connecting)
                return typeof(EntryFlowConnectingViewModel);
            if (state == EntryFlowStateEnum.Done)
                return typeof(EntryFlowDoneViewModel);
            if (state == EntryFlowStateEnum.Compatibility)
                return typeof(EntryFlowCompatabilityViewModel);
            if (state == EntryFlowStateEnum.ShowPair)
                return typeof(EntryFlowWelcomeViewModel);

            return null;
        }

        private void OnTrustedBondClosed()
        {
            this.TrustedBondClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
