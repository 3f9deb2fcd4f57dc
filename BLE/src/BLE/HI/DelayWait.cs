using System.Threading.Tasks;

namespace BLE.HI
{
    /// <summary>
    /// A wait for one device that ends when its time is up or when Continue is called, and fails
    /// with <see cref="BLEDeviceDisconnectedException"/> when Interrupt is called (the link
    /// dropped). Continue and Interrupt act on the waits running at the time.
    /// </summary>
    public class DelayWait
    {
        private readonly IBLEDevice _device;
        private readonly object _sync = new object();
        private TaskCompletionSource<bool> _current = NewSource();

        public DelayWait(IBLEDevice device)
        {
            _device = device;
        }

        public async Task Delay(int milliseconds)
        {
            Task<bool> signal;
            lock (_sync)
            {
                signal = _current.Task;
            }
            await Task.WhenAny(signal, Task.Delay(milliseconds));
            if (signal.IsCompleted && !signal.Result)
            {
                throw new BLEDeviceDisconnectedException(_device);
            }
        }

        public void Continue() => Complete(true);

        public void Interrupt() => Complete(false);

        private void Complete(bool carryOn)
        {
            TaskCompletionSource<bool> current;
            lock (_sync)
            {
                current = _current;
                _current = NewSource();
            }
            current.TrySetResult(carryOn);
        }

        private static TaskCompletionSource<bool> NewSource() =>
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
