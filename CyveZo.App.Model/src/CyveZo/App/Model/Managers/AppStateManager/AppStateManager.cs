/*
 * Tracks whether the app is active and focused, driven by lifecycle calls. Each real change raises
 * PropertyChanged for the flags that changed and raises AppStateChanged at once. It also schedules
 * AppStateConfirmed after ConfirmedDuration, and a newer change within that time replaces the
 * scheduled one, so only a state that holds is confirmed. Two auto-reset events let callers await
 * the foreground state (active and focused) or the background state (neither).
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model.Helpers;

namespace CyveZo.App.Model.Managers.AppStateManager
{
    public class AppStateManager : IAppStateManager
    {
        /// <summary>
        /// The default confirmation delay is one second.
        /// </summary>
        public AppStateManager()
            : this(TimeSpan.FromSeconds(1))
        {
        }

        public AppStateManager(TimeSpan confirmedDuration)
        {
            ConfirmedDuration = confirmedDuration;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsAppActive
        {
            get => _isAppActive;
            protected set
            {
                if (value == _isAppActive) return;
                _isAppActive = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAppActive)));
            }
        }

        public bool IsAppFocused
        {
            get => _isAppFocused;
            protected set
            {
                if (value == _isAppFocused) return;
                _isAppFocused = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAppFocused)));
            }
        }

        public TimeSpan ConfirmedDuration { get; }

        public event EventHandler<AppStateChangedEventArgs> AppStateChanged;
        public event EventHandler<AppStateChangedEventArgs> AppStateConfirmed;

        public virtual void OnStart()
        {
            // Repeated starts are ignored; only the first marks the app active.
            if (_started == false)
            {
                Logger.Info("Starting AppStateManager");
                _started = true;
                ChangeState(_started, IsAppFocused);
            }
        }

        public virtual void OnResume()
        {
            // Resuming restores activity only after OnStart has run. Before that the app stays
            // inactive.
            ChangeState(_started, IsAppFocused);
        }

        public virtual void OnSleep()
        {
            ChangeState(false, IsAppFocused);
        }

        public virtual void OnFocus()
        {
            ChangeState(IsAppActive, true);
        }

        public virtual void OnLostFocus()
        {
            ChangeState(IsAppActive, false);
        }

        public async Task WaitAsync(TimeSpan duration, CancellationToken cancelationToken)
        {
            // Waits until at least duration has passed since the last state change, recomputing
            // after each delay because a change during the delay moves the starting point.
            // Example: with duration 2 s and the last change 0.5 s ago, it waits 1.5 s. If a
            // change happens 1 s into that wait, the next pass computes 2 − 0.5 = 1.5 s more. A
            // zero or negative remainder returns at once.
            for (var wait = duration - (DateTime.UtcNow - _lastStateChanged); wait > TimeSpan.Zero; wait = duration - (DateTime.UtcNow - _lastStateChanged))
            {
                await Task.Delay(wait, cancelationToken);
            }
        }

        public Task WaitForForegroundAsync(CancellationToken cancellationToken)
        {
            if (IsAppActive && IsAppFocused)
                return Task.CompletedTask;

            Logger.Debug("Waiting for the app to be in foreground");
            return WaitForStateAsync(_foregroundEvent, () => IsAppActive && IsAppFocused, cancellationToken);
        }

        public Task WaitForBackgroundAsync(CancellationToken cancellationToken)
        {
            if (IsAppActive == false && IsAppFocused == false)
                return Task.CompletedTask;

            Logger.Debug("Waiting for the app to be in background");
            return WaitForStateAsync(_backgroundEvent, () => IsAppActive == false && IsAppFocused == false, cancellationToken);
        }

        private async Task WaitForStateAsync(AsyncAutoResetEvent signal, Func<bool> isReached, CancellationToken cancellationToken)
        {
            // A signal left over from an earlier state is ignored, and the wait goes on until the
            // state is really reached.
            do
            {
                await signal.WaitAsync(cancellationToken);
            } while (isReached() == false);
            // Pass the signal on so that other waiters for the same state also wake.
            signal.Set();
        }

        protected virtual void ChangeState(bool isAppActive, bool isAppFocused)
        {
            // Comparing whole states means a call that changes nothing raises no events and sets
            // no signal.
            var oldState = new AppState(IsAppActive, IsAppFocused);
            var newState = new AppState(isAppActive, isAppFocused);
            if (oldState == newState) 
                return;
            // PropertyChanged fires before AppStateChanged, so handlers of the latter already see
            // the new flag values.
            IsAppActive = isAppActive;
            IsAppFocused = isAppFocused;
            OnAppStateChanged(oldState, newState);
            // Mixed states, active but unfocused or the reverse, set neither signal.
            if (isAppActive && isAppFocused)
            {
                _foregroundEvent.Set();
                return;
            }

            if (isAppActive == false && isAppFocused == false)
            {
                _backgroundEvent.Set();
            }
        }

        protected virtual void OnAppStateChanged(AppState oldState, AppState newState)
        {
            Logger.Trace("OnAppStateChanged: IsAppActive({0}=>{1}), IsAppFocused({2}=>{3})", oldState.IsAppActive, newState.IsAppActive, oldState.IsAppFocused, newState.IsAppFocused);
            // ExecuteDeferred cancels any earlier pending confirmation. A change and change back
            // within ConfirmedDuration therefore confirms nothing, because the final state equals
            // the last confirmed one. The comparison is against _delayedAppState, the last
            // confirmed state, not against oldState.
            _delayedAction.ExecuteDeferred(ConfirmedDuration, new Action(() => {
                if (_delayedAppState != newState)
                {
                    Logger.Trace("AppStateConfirmed: IsAppActive({0}=>{1}), IsAppFocused({2}=>{3})", _delayedAppState.IsAppActive, newState.IsAppActive, _delayedAppState.IsAppFocused, newState.IsAppFocused);
                    AppStateConfirmed?.Invoke(this, new AppStateChangedEventArgs(_delayedAppState, newState));
                    _delayedAppState = newState;
                }
            }));
            AppStateChanged?.Invoke(this, new AppStateChangedEventArgs(oldState, newState));
            // Set after the handlers have run; WaitAsync measures its quiet period from this time.
            _lastStateChanged = DateTime.UtcNow;
        }

        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger(typeof(AppStateManager));
        private bool _started;
        private bool _isAppActive;
        private bool _isAppFocused;
        private DateTime _lastStateChanged = DateTime.UtcNow;
        private readonly AsyncAutoResetEvent _foregroundEvent = new AsyncAutoResetEvent();
        private readonly AsyncAutoResetEvent _backgroundEvent = new AsyncAutoResetEvent();
        private readonly DelayedAction _delayedAction = new DelayedAction();
        /// <summary>
        /// Last confirmed state. It starts as inactive and unfocused, so a first settled change
        /// back to that state raises no confirmation.
        /// </summary>
        private AppState _delayedAppState = new AppState(false, false);
    }
}
