/*
 * Extends IAppState with lifecycle callbacks (start, sleep, resume, focus and lost focus), change
 * and confirmed events, a ConfirmedDuration, and awaitable waits for a duration, for the
 * foreground or for the background.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Model.Managers
{
    public interface IAppStateManager : IAppState
    {
        event EventHandler<AppStateChangedEventArgs> AppStateChanged;
        event EventHandler<AppStateChangedEventArgs> AppStateConfirmed;

        TimeSpan ConfirmedDuration
        {
            get;
        }

        void OnStart();

        void OnSleep();

        void OnResume();

        void OnFocus();

        void OnLostFocus();

        /// <summary>
        /// All three waits take an optional CancellationToken, and its default value equals
        /// CancellationToken.None.
        /// </summary>
        Task WaitAsync(
            TimeSpan duration,
            CancellationToken cancelationToken = default(CancellationToken));

        Task WaitForForegroundAsync(
            CancellationToken cancellationToken = default(CancellationToken));

        Task WaitForBackgroundAsync(
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
