/*
 * Runs a callback once, dueTime milliseconds after construction, on the default scheduler; the
 * callback and its state travel as a tuple in the continuation state. The continuation runs only
 * if the delay completes, so cancelling before then stops the callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Gandalf.Wearables
{
    /// <summary>
    /// Simple timer implementation for platforms that do not implement System.Threaing.Timer.
    /// Same as https://stackoverflow.com/questions/40164546/when-to-dispose-of-a-cancellationtokensource
    /// </summary>
    internal sealed class SimpleTimer : CancellationTokenSource, IDisposable
    {
        internal SimpleTimer(SimpleTimerCallback callback, object state, int dueTime)
        {
            Task.Delay(TimeSpan.FromMilliseconds(dueTime), Token).ContinueWith(
                (myTask, myState) => {
                    var tuple = (Tuple<SimpleTimerCallback, object>)myState;
                    tuple.Item1(tuple.Item2);
                    return;
                }, 
                Tuple.Create(callback, state),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnRanToCompletion|TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default
            );
        }

        /// <summary>
        /// Because the class re-lists IDisposable, a using block calls this Dispose, which only
        /// cancels.
        /// </summary>
        public new void Dispose()
        {
            this.Cancel();
        }
    }
}
