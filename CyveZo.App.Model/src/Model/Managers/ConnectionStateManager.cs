/*
 * Decides when the connection manager disconnects or resumes discovery by reacting to three
 * events: a lost trusted connection, changes in app activity or focus, and BLE state changes.
 * Every reconnect path ends in Connect. Connect cancels any delayed reconnect and resumes
 * discovery only when BLE is on, the entry flow is complete, and the app is active or background
 * connections are allowed. DisconectAsync is the one disconnect path, and it too cancels a pending
 * delayed reconnect. The constructor subscribes to the events, and Initialize must then be called
 * to start BLE.
 */
using System;
using System.Threading.Tasks;
using BLE;
using Common.Logging;
using Model.Helpers;
using Persistence;

namespace Model.Managers
{
    public class ConnectionStateManager : IConnectionStateManager
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ConnectionStateManager>();
        /// <summary>
        /// This flag is set when focus is lost, or when BLE reports ON again while the app is
        /// unfocused. The next focus gain then calls Connect, which clears it.
        /// </summary>
        private bool _reconnectOnFocus;
        /// <summary>
        /// Holds the last state the BLE handler saw. It starts as NotDetermined so that the first
        /// real state, including ON, counts as a change.
        /// </summary>
        private BLEState _lastBleState;
        
        protected readonly IConnectionManager _connectionManager;
        protected readonly IAppStateManager _appStateManager;
        protected readonly IBLEManager _bleManager;
        protected readonly IPersistenceManager _persistenceManager;
        protected readonly IConnectionManagerConfiguration _configurationManager;
        /// <summary>
        /// Holds at most one pending delayed reconnect, because ExecuteDeferred cancels the
        /// previous one first; Connect and DisconectAsync both cancel it.
        /// </summary>
        protected readonly DelayedAction _delayedActionConnect = new DelayedAction();


        /// <summary>
        /// This is the wait before reconnecting after a lost trusted connection while the app is
        /// unfocused.
        /// </summary>
        public TimeSpan ReconnectDelay { get; set; } = TimeSpan.FromSeconds(30);

        public ConnectionStateManager(
            IConnectionManager connectionManager,
            IAppStateManager appStateManager,
            IBLEManager bleManager,
            IPersistenceManager persistenceManager,
            IConnectionManagerConfiguration configurationManager)
        {
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            _appStateManager = appStateManager ?? throw new ArgumentNullException(nameof(appStateManager));
            _bleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));


            _reconnectOnFocus = false;
            _lastBleState = BLEState.NotDetermined;

            // The handlers are attached here, and nothing in this class detaches them.
            _connectionManager.TrustedConnectionLost += ConnectionManager_TrustedConnectionLost;
            _appStateManager.AppStateChanged += AppStateManager_AppStateChanged;
            _bleManager.OnStateChanged += BleManager_OnStateChanged;
        }

        /// <summary>
        /// Starts the BLE manager and passes its current state through the change handler, so
        /// startup takes the same path as a later change.
        /// </summary>
        public Task Initialize()
        {
            _bleManager.Initialize();
            BleManager_OnStateChanged(_bleManager.State);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Forces a disconnect whatever the app state. It then reconnects at once if the app is
        /// focused, otherwise after ReconnectDelay through the deferred action.
        /// </summary>
        private async void ConnectionManager_TrustedConnectionLost()
        {
            await DisconectAsync(true);

            if (_appStateManager.IsAppFocused)
            {
                await Connect();
            }
            else
            {
                _delayedActionConnect.ExecuteDeferred(ReconnectDelay, async () => await Connect());
            }
        }

        /// <summary>
        /// Going inactive disconnects, but only when background disconnection is configured, and
        /// then returns, skipping the focus branch. Becoming active connects and then still
        /// evaluates the focus change.
        /// </summary>
        private async void AppStateManager_AppStateChanged(object sender, AppStateChangedEventArgs e)
        {
            if (e.IsAppActiveChanged)
            {
                if (!e.New.IsAppActive)
                {
                    await DisconectAsync();
                    return;
                }
                else
                {
                    await Connect();
                }
            }

            if (e.IsAppFocusedChanged)
            {
                if (!e.New.IsAppFocused)
                {
                    // Losing focus does not disconnect; it only marks that a reconnect is due on
                    // the next focus gain.
                    _reconnectOnFocus = true;
                }
                else
                {
                    if (_reconnectOnFocus)
                    {
                        await Connect();
                    }
                }
            }
        }

        /// <summary>
        /// A new ON state resets the connection manager if the entry flow is unfinished, and
        /// otherwise connects. Other new states are only recorded. A repeated ON while unfocused
        /// defers the connect to the next focus gain.
        /// </summary>
        private async void BleManager_OnStateChanged(BLEState state)
        {
            if (state != _lastBleState)
            {
                _lastBleState = state;
                logger.Trace($"BLE State changed {state}");

                if (state == BLEState.ON)
                {
                    if (!_persistenceManager.EntryFlowCompleted())
                    {
                        await _connectionManager.Reset(false, true);
                    }
                    else
                    {
                        await Connect();
                    }
                }
            }
            else
            {
                if (state == BLEState.ON && !_appStateManager.IsAppFocused)
                {
                    _reconnectOnFocus = true;
                }
            }
        }

        private async Task Connect()
        {
            // The flag is cleared first, so a focus gain after this call does not trigger a second
            // connect.
            _reconnectOnFocus = false;

            // Stop any pending connection when connect is called.
            await _delayedActionConnect.CancelAsync();

            // When this returns early, the delayed reconnect has already been cancelled, so
            // nothing stays pending.
            if (_bleManager.State != BLEState.ON)
            {
                return;
            }

            if (!_persistenceManager.EntryFlowCompleted())
            {
                return;
            }

            // Discovery resumes when the app is active, or in any state if background
            // disconnection is off. For example, when the app is inactive and
            // DisconnectWhenGoingToBackground is true, nothing happens.
            if (_appStateManager.IsAppActive || !_configurationManager.DisconnectWhenGoingToBackground)
            {
                _connectionManager.ResumeDiscovery();
            }
        }

        private async Task DisconectAsync(bool force = false)
        {
            // With force set, it always disconnects. Without force, it disconnects only when the
            // app is inactive and background disconnection is configured, so an active app stays
            // connected.
            if (force || (!force && !_appStateManager.IsAppActive && _configurationManager.DisconnectWhenGoingToBackground))
            {
                await _delayedActionConnect.CancelAsync();
                await _connectionManager.DisconnectAsync();
            }
        }
    }
}
