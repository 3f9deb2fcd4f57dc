/*
 * Serializes BLE reads and writes so that only one runs at a time: the entry at index 0 of the
 * list is the one running, and the others wait in arrival order. Invoke adds a SafeOperation,
 * starts it if the list was empty, then awaits that operation's completion, after which the same
 * call removes it and starts the next entry. A new write cancels queued writes to the same UUID
 * that have not yet started. Disconnected fails everything pending, and ShouldNotify lets
 * properties hold back change notifications while an operation on their UUID is listed.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using System.Xml.Linq;

namespace BLE.HI
{
    public class OperationQueue<T>
    {
        /// <summary>
        /// Notifications are held back only for properties that opt in through PreventNotification,
        /// and only while a queued or running operation targets the same UUID.
        /// </summary>
        public bool ShouldNotify(IHIProperty p)
        {
            if (p.PreventNotification)
            {
                foreach (SafeOperation<T> op in operations)
                {
                    if (op.OperationUUID == p.UUID)
                        return false;
                }
            }
            return true;
        }

        public Task<T> InvokeRead(IBLEDevice device, Guid uuid, string name, SafeAction<T> action)
        {
            return Invoke(device, uuid, name, action, false);
        }

        public Task<T> InvokeWrite(IBLEDevice device, Guid uuid, string name, SafeAction<T> action)
        {
            return Invoke(device, uuid, name, action, true);
        }
        private async Task<T> Invoke(IBLEDevice device, Guid uuid, string name, SafeAction<T> action, bool isWrite)
        {
            // With queueing off, the action runs directly, without the ordering, cancellation and
            // timeout of the queue.
            if (!shouldQueueUp)
                return await action.Invoke();

            SafeOperation<T> operation = new SafeOperation<T>(device, uuid, name, action, isWrite);
            if (operations.Count == 0)
            {
                operations.Add(operation);
                // Not awaited: the operation reports its outcome through Succeeded or Failed,
                // which the wait below picks up.
                operation.Invoke();
            }
            else
            {
                if (isWrite)
                {
                    List<SafeOperation<T>> redundantWrites = new List<SafeOperation<T>>();
                    // The loop stops at index 1, so the head, which is already running, is never
                    // cancelled. Example: list [W(A) running, R(B), W(A)] plus a new W(A) cancels
                    // only the W(A) at index 2, giving [W(A), R(B), new W(A)].
                    for (int i = operations.Count - 1; i >= 1; --i)
                    {
                        SafeOperation<T> queuedOperation = operations[i];
                        if (queuedOperation.OperationUUID == uuid && queuedOperation.IsWrite)
                        {
                            redundantWrites.Add(queuedOperation);
                        }
                    }
                    // They are removed before being cancelled, so when their waiters wake they are
                    // no longer in the list and cannot be taken for the head.
                    foreach (SafeOperation<T> op in redundantWrites)
                    {
                        operations.Remove(op);
                    }
                    foreach (SafeOperation<T> op in redundantWrites)
                    {
                        op.Cancel();
                    }
                }
                operations.Add(operation);
            }

            T res;
            try
            {
                // The 20-second timeout starts here, not when the operation reaches the head, so
                // time spent waiting behind other entries counts toward it.
                res = await operation.WaitForCompletion();
            }
            finally
            {
                // Only the head removes itself and starts the next entry. Waiters that
                // timed out in the middle are just removed from the list.
                if (operations.Count > 0 && ReferenceEquals(operation, operations[0]))
                {
                    operations.RemoveAt(0); // If the operation was not successful, we still need to remove it.
                    if (operations.Count > 0)
                        operations[0].Invoke();
                }
                else
                {
                    operations.Remove(operation);
                }
            }
            return res;
        }

        public void Disconnected(IBLEDevice device)
        {
            // The list is copied and cleared first, so when each waiter wakes from Failed its
            // finally block finds an empty list and starts no further entry.
            List<SafeOperation<T>> copy = new List<SafeOperation<T>>();
            copy.AddRange(operations);
            operations.Clear();
            foreach (SafeOperation<T> operation in copy)
            {
                operation.Failed(new BLEDeviceDisconnectedException(device));
            }
            operations.Clear();
        }

        private List<SafeOperation<T>> operations = new List<SafeOperation<T>>();
        private bool shouldQueueUp = true;

    }

    /// <summary>
    /// One queued action plus the event its waiter blocks on; completed and either result or
    /// failedException are set before the event is signalled.
    /// </summary>
    public class SafeOperation<T>
    {
        private static ILogger logger = LogProvider.LogManager.GetLogger<SafeOperation<T>>();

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
            handle = new ManualResetEvent(false);
            Device = device;
            operation = action;
            IsWrite = isWrite;
        }

        public bool IsWrite { get; set; }

        public IBLEDevice Device { get; private set; }
        public Guid OperationUUID { get { return uuid; } }

        internal async Task<T> WaitForCompletion()
        {
            // WaitOne blocks, so it runs on a thread-pool thread. It returns after 20,000 ms even
            // if the event was never set, which is why completed is checked next.
            await Task.Run(() => { handle.WaitOne(20*1000); });
            if (!completed)
                throw new TimeoutBLEException(Device, String.Format("Could not complete {0} in time : {1}", name, uuid));
            if (failedException == null)
                return result;
            throw failedException;
        }

        /// <summary>
        /// Sets completed before signalling so the woken waiter sees the outcome; the exception is
        /// logged here and rethrown later by WaitForCompletion.
        /// </summary>
        internal void Failed(Exception ex)
        {
            completed = true;
            logger.Error(ex, "failed safe opeartion");
            failedException = ex;
            handle.Set();
        }

        internal void Succeeded(T res)
        {
            completed = true;
            result = res;
            handle.Set();
        }

        internal async Task Invoke()
        {
            try
            {
                // Reset first so the waiter never sees a signal left over from an earlier run of
                // this operation.
                completed = false;
                handle.Reset();
                // Any exception from the action, including one thrown before its first await,
                // becomes Failed instead of propagating.
                Succeeded(await operation.Invoke());
            }
            catch (Exception ex)
            {
                Failed(ex);
            }
        }

        internal void Cancel()
        {
            Failed(new BLEDeviceOperationCanceledException(Device, "Operation was cancelled"));
        }
    }
}
