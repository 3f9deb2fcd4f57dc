/*
 * Switches the device between an in-situ app and its normal app by writing a two-byte command and
 * then waiting for the next property notification to confirm it. Start and stop each register a
 * one-shot handler that completes a TaskCompletionSource with whether the reply matches the
 * expected status and id bytes. The handler is removed in finally, whether the call succeeds or
 * throws. InterruptInSitu writes its command without waiting for any reply.
 */
using BLE;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNLoadInSitu : PlatformProperty
    {
        public async Task StartInSituApp()
        {
            var res = new TaskCompletionSource<bool>();
            // Only the first notification counts because TrySetResult ignores later ones, so an
            // unexpected first reply fails the call.
            PropertyChanged eventHandler = (IHIProperty p) =>
            {
                var b = p.Data;
                // Check that status byte is 15 and Id is 128
                res.TrySetResult(((b.Length == 2) && (b[0] == 15) && (b[1] == 128)));
            };

            // Subscribed before the write so that a reply arriving right after the write is not
            // missed.
            OnPropertyChanged += eventHandler;

            try
            {
                await Write(new byte[2] { 1, 0 });

                // There is no timeout here; the await lasts until a notification arrives.
                if (!await res.Task)
                    throw new BLEDeviceException(this.platform.Device, "Could not load insitu app");
            }
            finally
            {
                OnPropertyChanged -= eventHandler;
            }
        }

        public Task InterruptInSitu()
        {
            return this.Write(new byte[2] { 0, 0 });
        }

        public async Task StopInSituApp()
        {
            var res = new TaskCompletionSource<bool>();
            PropertyChanged eventHandler = (IHIProperty p) =>
            {
                var b = p.Data;
                // Check that status byte is 0 and Id is 128
                res.TrySetResult(((b.Length == 2) && (b[0] == 0) && (b[1] == 128)));
            };

            OnPropertyChanged += eventHandler;

            try
            {
                // new byte[2] is {0, 0}, the same bytes InterruptInSitu writes, but here the reply
                // is awaited and checked.
                await Write(new byte[2]);

                if (!await res.Task)
                    throw new BLEDeviceException(this.platform.Device, "Could not load normal app");
            }
            finally
            {
                OnPropertyChanged -= eventHandler;
            }
        }
    }
}
