namespace CyveZo.App.HI.SafePlatform
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using CyveZo.App.BLE;

    /// <summary>
    /// Queue for BLE operations - used to ensure that only one operation happens at a time.
    /// </summary>
    /// <typeparam name="T">Return type of the operation</typeparam>
    public class OperationQueue<T>
    {
        /// <summary>
        /// operations[0] is the running operation. The rest wait in arrival order.
        /// </summary>
        private List<SafeOperation<T>> operations = new List<SafeOperation<T>>();

        private bool shouldQueueUp = true;

        /// <summary>
        /// For properties that set PreventNotification, notifications are dropped while any
        /// operation on the same UUID is queued or running.
        /// </summary>
        public bool ShouldNotify(IHIProperty p)
        {
            if (p.PreventNotification)
            {
                foreach (var operation in operations)
                {
                    if (operation.OperationUUID == p.UUID)
                    {
                        return false;
                    }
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
            T value;

            if (this.shouldQueueUp)
            {
                var operation = new SafeOperation<T>(device, uuid, name, action, isWrite);

                // An empty queue starts the operation at once. Otherwise it waits until it reaches
                // the head.
                if (this.operations.Count == 0)
                {

                    operations.Add(operation);
                    operation.Invoke();
                }
                else
                {
                    if (isWrite) //it's a new write so lets cancel any outstanding values there is
                    {
                        var removeOperations = new List<SafeOperation<T>>();
                        // A new write cancels the waiting writes on the same UUID. The loop
                        // stops at index 1, so the running head is never touched.
                        for (int i = operations.Count - 1; i >= 1; i--)
                        {
                            var op = operations[i];
                            if (op.OperationUUID == uuid && op.IsWrite)
                            {
                                removeOperations.Add(op);
                            }
                        }

                        // Entries are removed before being cancelled, so their finally blocks
                        // never find them at the head.
                        foreach (var op in removeOperations)
                        {
                            operations.Remove(op); //remove from main list

                        }
                        foreach (var op in removeOperations)
                        {
                            op.Cancel();
                        }
                    }
                    operations.Add(operation);
                }

                try
                {
                    value = await operation.WaitForCompletion();
                }
                finally
                {
                    // Only the head advances the queue. It removes itself and starts the next
                    // operation. Operations that are not at the head only remove themselves.
                    if (operations.Count > 0 && operation == operations[0])
                    {
                        operations.RemoveAt(0);

                        if (operations.Count > 0)
                        {
                            operations[0].Invoke();
                        }
                    }
                    else
                    {
                        operations.Remove(operation);
                    }
                }
            }
            else
            {
                value = await action.Invoke();
            }

            return value;
        }

        /// <summary>
        /// Every operation, the running one included, fails with a disconnect exception. The list
        /// is copied and cleared first.
        /// </summary>
        public void Disconnected(IBLEDevice device)
        {
            var operationsCopy = new List<SafeOperation<T>>();
            operationsCopy.AddRange(operations);
            operations.Clear();

            foreach (var operation in operationsCopy)
            {
                operation.Failed(new BLEDeviceDisconnectedException(device));
            }

            operations.Clear();
        }
    }
}
