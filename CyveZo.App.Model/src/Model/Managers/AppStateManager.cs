/*
 * Tracks whether the app is active and focused from the platform lifecycle calls, and ignores
 * every call until OnStart has run. Each call funnels into ChangeState, which stores a changed
 * pair, raises AppStateChanged at once, schedules a deferred confirmation through DelayedAction,
 * and signals one of two auto-reset events when the app becomes fully foreground or fully
 * background. The two WaitFor methods wait on those events, while WaitAsync waits on the time of
 * the last change.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Model.Helpers;
using Nito.AsyncEx;
using static Common.Logging.LogProvider;

namespace Model.Managers
{
    public class AppStateManager : IAppStateManager
    {
        private static readonly Common.Logging.ILogger logger = LogManager.GetLogger(typeof(AppStateManager));

        /// <summary>
        /// Set by OnStart; until then ChangeState and OnAppStateChanged return without doing
        /// anything.
        /// </summary>
        private bool _started;

        public bool IsAppActive { get; protected set; }
        public bool IsAppFocused { get; protected set; }

        public event EventHandler<AppStateChangedEventArgs> AppStateChanged;
        /// <summary>
        /// Raised once a state has held for ConfirmedDuration; a change undone within that time
        /// confirms nothing.
        /// </summary>
        public event EventHandler<AppStateChangedEventArgs> AppStateConfirmed;

        public TimeSpan ConfirmedDuration { get; } = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Starts at construction time, so WaitAsync called before any change counts from
        /// construction.
        /// </summary>
        private DateTime _lastStateChanged = DateTime.UtcNow;
        private readonly AsyncAutoResetEvent _foregroundEvent = new AsyncAutoResetEvent();
        private readonly AsyncAutoResetEvent _backgroundEvent = new AsyncAutoResetEvent();
        private readonly DelayedAction _delayedAction = new DelayedAction();
        /// <summary>
        /// Last state reported by AppStateConfirmed; because it starts inactive and unfocused, the
        /// first confirmation after OnStart, which reports active, fires.
        /// </summary>
        private IAppState _confirmedAppState = new AppState(false, false);

        public virtual void OnStart()
        {
            logger.Info("Starting AppStateManager");

            _started = true;
            // _started must be set first or ChangeState would drop this call; focus keeps whatever
            // IsAppFocused already holds.
            ChangeState(true, IsAppFocused);
        }

        public virtual void OnSleep()
        {
            ChangeState(false, IsAppFocused);
        }

        public virtual void OnResume()
        {
            ChangeState(_started, IsAppFocused);
        }

        public virtual void OnFocus()
        {
            ChangeState(IsAppActive, true);
        }

        public virtual void OnLostFocus()
        {
            ChangeState(IsAppActive, false);
        }

        protected virtual void ChangeState(bool isAppActive, bool isAppFocused)
        {
            if (!_started)
            {
                return;
            }

            // A call that repeats the current pair raises no event and leaves _lastStateChanged
            // untouched, so it does not extend WaitAsync.
            if (isAppActive != IsAppActive || isAppFocused != IsAppFocused)
            {
                if (isAppActive != IsAppActive)
                {
                    logger.Trace($"IsAppActive changed to {isAppActive}");
                }

                if (isAppFocused != IsAppFocused)
                {
                    logger.Trace($"IsAppFocused changed to {isAppFocused}");
                }

                // Snapshot taken before the properties are overwritten, so handlers get the real
                // previous pair.
                var oldAppState = new AppState(IsAppActive, IsAppFocused);

                IsAppActive = isAppActive;
                IsAppFocused = isAppFocused;

                OnAppStateChanged(oldAppState, this);

                // A mixed state such as active but unfocused signals neither event, so both kinds
                // of waiter keep waiting.
                if (isAppActive && isAppFocused)
                {
                    _foregroundEvent.Set();
                }
                else if (!isAppActive && !isAppFocused)
                {
                    _backgroundEvent.Set();
                }
            }
        }

        /// <summary>
        /// Waits until no state change has happened for the given duration.
        /// </summary>
        public async Task WaitAsync(TimeSpan duration, CancellationToken cancelationToken = default(CancellationToken))
        {
            // Recomputes the remaining time after each delay, so a change made during the wait
            // starts the count again: with a duration of 1 s and the last change 0.3 s ago, it
            // waits 0.7 s, then loops again if another change landed meanwhile.
            for (var wait = duration - (DateTime.UtcNow - _lastStateChanged); wait > TimeSpan.Zero; wait = duration - (DateTime.UtcNow - _lastStateChanged))
            {
                await Task.Delay(wait, cancelationToken);
            }
        }

        public Task WaitForForegroundAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // This fast path leaves any earlier signal on the event; WaitForStateAsync rechecks
            // the state after waking, so such a stale signal cannot end a later wait early.
            if (IsAppActive && IsAppFocused)
                return Task.CompletedTask;

            return WaitForStateAsync(_foregroundEvent, () => IsAppActive && IsAppFocused, cancellationToken);
        }

        public Task WaitForBackgroundAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!IsAppActive && !IsAppFocused)
                return Task.CompletedTask;

            return WaitForStateAsync(_backgroundEvent, () => !IsAppActive && !IsAppFocused, cancellationToken);
        }

        private async Task WaitForStateAsync(AsyncAutoResetEvent signal, Func<bool> isReached, CancellationToken cancellationToken)
        {
            // A signal left over from an earlier state is ignored, and the wait goes on until the
            // state is really reached.
            do
            {
                await signal.WaitAsync(cancellationToken);
            } while (!isReached());
            // Pass the signal on so that other waiters for the same state also wake.
            signal.Set();
        }

        protected virtual void OnAppStateChanged(IAppState oldState, IAppState newState)
        {
            if (!_started)
            {
                return;
            }

            // newState is this manager, whose properties keep changing, so the values are copied
            // now for the deferred check.
            var confirmedState = new AppState(newState.IsAppActive, newState.IsAppFocused);
            _delayedAction.ExecuteDeferred(ConfirmedDuration, new Action(() =>
            {
                // A deferred state equal to the last confirmed one raises nothing, so settling
                // back into that state gives no confirmation.
                if (_confirmedAppState.IsAppActive != confirmedState.IsAppActive || _confirmedAppState.IsAppFocused != confirmedState.IsAppFocused)
                {
                    AppStateConfirmed?.Invoke(this, new AppStateChangedEventArgs(_confirmedAppState, confirmedState));
                    _confirmedAppState = confirmedState;
                }
            }));
            // Handlers receive the live manager as the new state, not a snapshot.
            AppStateChanged?.Invoke(this, new AppStateChangedEventArgs(oldState, this));
            _lastStateChanged = DateTime.UtcNow;
        }
    }
}
