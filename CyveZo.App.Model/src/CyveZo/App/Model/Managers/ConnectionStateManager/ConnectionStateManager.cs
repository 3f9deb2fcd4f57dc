/*
 * Decides when discovery resumes and when the connection is dropped, reacting to app activity and
 * focus changes, BLE adapter state changes and lost trusted connections. The constructor only
 * subscribes to these events; Initialize then reads the current adapter state and feeds it through
 * the same handler. Every reconnect goes through Connect, which needs the adapter on and the entry
 * flow completed. Every disconnect goes through DisconectAsync, which honours the
 * background-disconnect setting unless forced. A reconnect-on-focus flag remembers that a
 * reconnect was skipped while the app was unfocused.
 */
using CyveZo.App.BLE;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model.Extensions;
using CyveZo.App.Model.Helpers;
using CyveZo.App.Persistence;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.App.Model.Managers.ConnectionStateManager
{
    public class ConnectionStateManager : IConnectionStateManager
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ConnectionStateManager>();

        /// <summary>
        /// Set when focus is lost, or when the adapter reports On again while unfocused. Each
        /// Connect call clears it, so a regained focus triggers at most one reconnect.
        /// </summary>
        private bool _reconnectOnFocus;
        /// <summary>
        /// Starts as Unknown so the first real adapter state always counts as a change.
        /// </summary>
        private BLEState _lastBleState;

        protected readonly IConnectionManager _connectionManager;
        protected readonly IAppStateManager _appStateManager;
        protected readonly IBLEManager _bleManager;
        protected readonly IPersistenceManager _persistenceManager;
        protected readonly IConnectionManagerConfiguration _configurationManager;

        /// <summary>
        /// Cancelled at the start of Connect and before each disconnect.
        /// </summary>
        protected readonly DelayedAction _delayedActionConnect = new DelayedAction();

        public TimeSpan ReconnectDelay { get; set; } = TimeSpan.FromSeconds(30);

        public ConnectionStateManager(IConnectionManager connectionManager,
            IAppStateManager appStateManager, IBLEManager bleManager,
            IPersistenceManager persistenceManager, IConnectionManagerConfiguration configurationManager)
        {
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            _appStateManager = appStateManager ?? throw new ArgumentNullException(nameof(appStateManager));
            _bleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));

            _reconnectOnFocus = false;
            _lastBleState = BLEState.Unknown;

            _connectionManager.TrustedConnectionLost += ConnectionManager_TrustedConnectionLost;
            _appStateManager.AppStateChanged += AppStateManager_AppStateChanged;

            _bleManager.OnStateChanged += BleManager_OnStateChanged;
        }

        public async Task Initialize()
        {
            _bleManager.Initialize();

            await _bleManager.GetStateAsync(new CancellationTokenSource().Token);

            // Routes the freshly read state through the change handler. For example, with the
            // adapter already on, Unknown becomes On and a reconnect or a reset follows.
            BleManager_OnStateChanged(_bleManager.State);
        }

        private async void ConnectionManager_TrustedConnectionLost()
        {
            // Forced, so the connection is dropped even when the app is active or the
            // configuration keeps connections in the background.
            await DisconectAsync(true);

            if (_appStateManager.IsAppFocused)
            {
                await Connect();
            }
        }

        private async void AppStateManager_AppStateChanged(object sender, AppStateChangedEventArgs e)
        {
            logger.Trace("AppStateManager_AppStateChanged = {0}", e.New.IsAppActive);

            if (e.IsAppActiveChanged)
            {
                // Going inactive disconnects and returns early, so focus changes carried by the
                // same event are ignored.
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
                    // Remembers the lost focus so the next focus gain reconnects.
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

        private async void BleManager_OnStateChanged(BLEState state)
        {
            // A repeated state skips the connect logic below.
            if (state != _lastBleState)
            {
                _lastBleState = state;

                logger.Trace("BLE State changed {0}", state);

                if (state == BLEState.On)
                {
                    if (!_persistenceManager.EntryFlowCompleted())
                    {
                        // Before the entry flow is completed, the connection manager is reset
                        // instead of reconnecting.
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
                if (state == BLEState.On)
                {
                    // A repeated On while unfocused defers the reconnect until focus returns.
                    if (!_appStateManager.IsAppFocused)
                    {
                        _reconnectOnFocus = true;
                    }
                }
            }
        }

        private async Task Connect()
        {
            logger.Trace("Connect() reconnectOnFocus={0}", _reconnectOnFocus);

            _reconnectOnFocus = false;

            await _delayedActionConnect.CancelAsync();

            if (_bleManager.State != BLEState.On)
            {
                return;
            }

            if (!_persistenceManager.EntryFlowCompleted())
            {
                logger.Info("Does not reconnect, entry flow not completed");

                return;
            }

            logger.Info("Connect if appActive={0} or !disconnectWhenGoingToBackground={1}", _appStateManager.IsAppActive, !_configurationManager.DisconnectWhenGoingToBackground);
            // In the background, discovery resumes only when the configuration does not ask for a
            // disconnect. For example, active false with DisconnectWhenGoingToBackground true
            // leaves discovery untouched.
            if (_appStateManager.IsAppActive || !_configurationManager.DisconnectWhenGoingToBackground)
            {
                _connectionManager.ResumeDiscovery();
            }
        }

        private async Task DisconectAsync(bool force = false)
        {
            // Without force, this disconnects only when the app is inactive and the configuration
            // asks for background disconnects.
            if (force || (!_appStateManager.IsAppActive && _configurationManager.DisconnectWhenGoingToBackground))
            {
                await _delayedActionConnect.CancelAsync(); ;

                await _connectionManager.DisconnectAsync();
            }
        }
    }
}
