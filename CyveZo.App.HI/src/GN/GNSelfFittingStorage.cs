/*
 * Reads and writes a 512-byte storage area on the device in chunks through one characteristic,
 * using a four-byte header: an operation code, a zero byte and a little-endian offset. Writes
 * append up to 250 data bytes after the header. Reads send the header alone and take the next
 * property notification as the result. One AsyncLock serialises reads and writes so that only one
 * request is waiting for a reply at a time, and a disconnect fails any pending read.
 */
using Nito.AsyncEx;
using BLE;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNSelfFittingStorage : PlatformProperty
    {
        enum GNSelfFittingOperation
        {
            ReadOperation = 1,
            WriteOperation = 2,
            FinalizeOperation = 3,
        }

        public static int TotalLength => 512;
        public static int BucketLength => 250;
        

        /// <summary>
        /// The checks run in a fixed order, so the first one that fails picks the message: size
        /// limit, then fit, then empty, then even length. For example, offset 400 with 120 bytes
        /// fails because 520 exceeds 512.
        /// </summary>
        public static void ValidateSetArguments(int offset, byte[] data)
        {
            ValidateOffsetArgument(offset);
            if (data.Length > BucketLength) { throw new ArgumentException("data's size is max 250"); }
            if ((offset + data.Length) > TotalLength) { throw new ArgumentException("data cannot fit in the instrument storage, max is 512"); }
            if (data.Length == 0) { throw new ArgumentException("data's size must not be empty"); }
            if ((data.Length % 2) != 0) { throw new ArgumentException("data's size must be even"); }
        }

        public static void ValidateOffsetArgument(int offset)
        {
            // Offsets must be even, like data lengths, so storage is addressed in two-byte steps.
            if ((offset % 2) != 0) { throw new ArgumentException("index must be even"); }
        }

        readonly AsyncLock _setlock = new AsyncLock();
        public async Task SetStorage(int offset, byte[] data)
        {
            GNSelfFittingStorage.ValidateSetArguments(offset, data);

            using (await _setlock.LockAsync())
            {
                // The offset is split low byte first, so offset 300 (0x012C) gives the header 02
                // 00 2C 01, followed by the data.
                await Write(new byte[] { (byte)GNSelfFittingOperation.WriteOperation, 0, (byte)(offset & 0xFF), (byte)((offset >> 8) & 0xFF) }.Concat(data).ToArray());
            }
           
        }

        TaskCompletionSource<byte[]> _storageCompletion;


        public async Task<byte[]> GetStorage(int offset)
        {
            GNSelfFittingStorage.ValidateOffsetArgument(offset);

            using (await _setlock.LockAsync())
            {

                // Kept in a field so that Disconnected can fail it; the lock ensures only one is
                // live at a time.
                _storageCompletion = new TaskCompletionSource<byte[]>();

                void hh(IHIProperty prop)
                {
                    // The first notification after subscribing completes the read with whatever
                    // bytes it carries; the reply's length is not checked here.
                    _storageCompletion.SetResult(prop.Data);
                }

                this.OnPropertyChanged += hh;
                try
                {
                    await Write(new byte[] { (byte)GNSelfFittingOperation.ReadOperation, 0, (byte)(offset & 0xFF), (byte)((offset >> 8) & 0xFF) });
                    return await _storageCompletion.Task;
                }
                finally
                {
                    // Cleared before unsubscribing so that a later disconnect does not touch a
                    // finished read.
                    _storageCompletion = null;
                    this.OnPropertyChanged -= hh;
                }
            }
        }

        internal override void Disconnected()
        {
            base.Disconnected();
            // Fails a pending GetStorage with a disconnect exception; the null check covers the
            // case where no read is waiting.
            _storageCompletion?.TrySetException(new BLEDeviceDisconnectedException(platform.Device, "While waiting for data written to storage"));
        }
    }
}
