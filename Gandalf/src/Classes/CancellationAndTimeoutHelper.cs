/*
 * Awaits a task against a deadline and, when requiresNetwork is true, against loss of cloud
 * availability, and turns whichever comes first into a result or an exception. If the task wins,
 * its result or exception passes through. If the delay wins, cts is cancelled and TimeoutException
 * is thrown. If the poller wins, cts is cancelled and NoNetworkException is thrown. The method
 * only signals cts, so stopping the work is left to whatever observes that token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Logging;

namespace Gandalf.Classes
{
    public static class CancellationAndTimeoutHelper
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(CancellationAndTimeoutHelper));

        public static async Task<T> Run<T>(Task<T> task, TimeSpan timeout, CancellationTokenSource cts = null, bool requiresNetwork = false)
        {
            var pollStop = new CancellationTokenSource();
            try
            {
                Task winner = null;
                Task networkTask = null;

                if (requiresNetwork == true)
                {
                    // The poller checks every 200 ms, so a drop is never noticed before the first
                    // delay ends. The loop stops once finally cancels pollStop, so it does not
                    // outlive Run.
                    networkTask = Task.Run(async () =>
                    {
                        var cm = await Singleton.Get<Cloud.ICloudManager>();
                        do
                        {
                            await Task.Delay(200);
                        }
                        while (cm.IsCloudAvailable && !pollStop.IsCancellationRequested);

                        if (!pollStop.IsCancellationRequested)
                            logger.Warn($"Bailing out, no network");
                    });

                    winner = await Task.WhenAny(task, Task.Delay(timeout), networkTask);
                }
                else
                {
                    winner = await Task.WhenAny(task, Task.Delay(timeout));
                }

                if (winner == networkTask)
                {
                    cts?.Cancel();
                    throw new NoNetworkException();
                }

                if (winner == task)
                {
                    return await task;
                }
                else
                {
                    cts?.Cancel();
                    throw new TimeoutException();
                }

            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException();
            }
            finally
            {
                pollStop.Cancel();
            }
        }
    }
}
