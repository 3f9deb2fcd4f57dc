/*
 * Wraps one queued BLE action so that its outcome can be awaited apart from when it runs. Invoke
 * runs the action and records a result or an exception, and Cancel and Failed record an exception.
 * Each of these paths sets a manual-reset event, which WaitForCompletion waits on for up to 20
 * seconds on a pool thread. After the wait it throws a timeout if nothing was recorded, rethrows a
 * recorded exception, or returns the result.
 */
namespace CyveZo.App.HI.SafePlatform
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using CyveZo.App.BLE;
    using CyveZo.App.Common.Logging;

    public class SafeOperation<T>
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<SafeOperation<T>>();

        private SafeAction<T> operation;

        private ManualResetEvent handle;

        private Exception failedException;
        private T result;
        private bool completed;
        private Guid uuid;
        private string name;

        public SafeOperation(IBLEDevice device, Guid uuid, string name, SafeAction<T> action, bool isWrite)
        {
            this.uuid = uuid;
            this.name = name;
            this.handle = new ManualResetEvent(false);
            this.Device = device;
            this.operation = action;
            this.IsWrite = isWrite;
        }

        public bool IsWrite { get; set; }

        public IBLEDevice Device { get; private set; }

        public Guid OperationUUID { get { return uuid; } }
       
        internal async Task<T> WaitForCompletion()
        {
            // The result of WaitOne is ignored and the completed flag decides the outcome, so an
            // operation still waiting to start after 20 seconds also ends in a timeout.
            await Task.Run(() => { handle.WaitOne(20000); });
            if (!completed)
            {
                throw new TimeoutBLEException(Device, string.Format("Could not complete {0} in time : {1}", name, uuid));
            }

            if (failedException != null)
            {
                throw failedException;
            }
            return result;
        }

        internal void Failed(Exception ex)
        {
            this.completed = true;
            logger.Error(ex, "failed safe opeartion");
            this.failedException = ex;
            this.handle.Set();
        }

        internal void Succeeded(T res)
        {
            this.completed = true;
            this.result = res;
            this.handle.Set();
        }

        internal async Task Invoke()
        {
            try
            {
                // Clearing the flag and resetting the event first drops any outcome recorded
                // before the action started.
                this.completed = false;
                handle.Reset();
                Succeeded(await this.operation.Invoke());
            }
            catch (Exception ex)
            {
                Failed(ex);
            }
        }

        internal void Cancel()
        {
            Failed(new BLEDeviceOperationCanceledException(this.Device, "Operation was cancelled"));
        }
    }
}
