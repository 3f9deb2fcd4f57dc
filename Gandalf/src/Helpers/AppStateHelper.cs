/*
 * Debounces app state changes reported by an IAppStateManager. Each change notification cancels
 * the pending delay and starts a new one. Only when a delay runs to the end are the live active
 * and focused flags compared with the last confirmed snapshot, and AppStateChangedAndConfirmed is
 * raised if they differ. The public wait methods use the same cancellation source field, so a
 * state change cancels whichever delay was started most recently.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gandalf.Extensions;
using Model.Managers;

namespace Gandalf.Helpers
{
    public class AppStateHelper
    {
        #region Private

        private readonly IAppStateManager _appStateManager;

        /// <summary>
        /// Source of the most recently started delay. Each ThrowIfAppStateChangesAsync call
        /// replaces it, so AppStateChanged cancels only that latest delay.
        /// </summary>
        private CancellationTokenSource _changeStateCancellationTokenSource;
        /// <summary>
        /// Last confirmed snapshot, seeded from the manager in the constructor and changed only
        /// after a confirmed event; it is the baseline for the comparison.
        /// </summary>
        private bool _isAppActive;
        private bool _isAppFocused;
        private int _confirmationDuration;

        #endregion

        #region Events

        public event EventHandler<AppStateChangedEventArgs> AppStateChangedAndConfirmed;

        #endregion

        public AppStateHelper(IAppStateManager appStateManager, int confirmationDuration)
        {
            _appStateManager = appStateManager;
            _confirmationDuration = confirmationDuration;

            _isAppActive = _appStateManager.IsAppActive;
            _isAppFocused = _appStateManager.IsAppFocused;

            _appStateManager.AppStateChanged += AppStateChanged;
        }

        /// <summary>
        /// With a duration of 500 ms, a change at 0 ms starts a delay ending at 500 ms. A second
        /// change at 200 ms cancels it and starts one ending at 700 ms, so the comparison runs
        /// once, at 700 ms.
        /// </summary>
        private void AppStateChanged(object sender, AppStateChangedEventArgs e)
        {
            _changeStateCancellationTokenSource?.Cancel();
            RaiseEventIfAppStateIsConfirmedAsync().FireAndForgetSafeAsync();
        }

        private async Task RaiseEventIfAppStateIsConfirmedAsync()
        {
            // A cancelled delay throws here and the empty catch swallows it, so a superseded
            // confirmation ends without raising anything.
            try
            {
                await ThrowIfAppStateChangesAsync(_confirmationDuration);

                // A flag that flips and flips back inside the window matches the snapshot again,
                // so no event is raised.
                if (_isAppActive != _appStateManager.IsAppActive || _isAppFocused != _appStateManager.IsAppFocused) {
                    AppStateChangedAndConfirmed?.Invoke(this, new AppStateChangedEventArgs(new AppState(_isAppActive, _isAppFocused), new AppState(_appStateManager.IsAppActive, _appStateManager.IsAppFocused)));
                    // The snapshot is updated after the handlers run, so while they run it still
                    // holds the old state, matching the event's old AppState.
                    _isAppActive = _appStateManager.IsAppActive;
                    _isAppFocused = _appStateManager.IsAppFocused;
                }
            }
            catch
            {
            }
        }

        public async Task ThrowIfAppStateChangesAsync()
        {
            await ThrowIfAppStateChangesAsync(_confirmationDuration);
        }

        /// <summary>
        /// Completes after timeout milliseconds, or faults with a cancellation exception if a state
        /// change cancels the token first.
        /// </summary>
        public async Task ThrowIfAppStateChangesAsync(int timeout)
        {
            _changeStateCancellationTokenSource = new CancellationTokenSource();
            var token = _changeStateCancellationTokenSource.Token;

            await Task.Delay(timeout, token);
        }

        public async Task WaitForAppStateToSettleAsync()
        {
            await WaitForAppStateToSettleAsync(_confirmationDuration);
        }

        /// <summary>
        /// Restarts the wait after every cancellation, so it returns only once a full
        /// settleDuration passes with no state change; steady changes keep it looping.
        /// </summary>
        public async Task WaitForAppStateToSettleAsync(int settleDuration)
        {
            while (true)
            {
                try
                {
                    await ThrowIfAppStateChangesAsync(settleDuration);
                    break;
                }
                catch
                {
                }
            }
        }
    }
}
