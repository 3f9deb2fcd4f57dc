/*
 * Reads a logging record that the device sends back as a series of notifications after a one-byte
 * start command. Read installs the CollectADL handler once. InternalRead writes the start command
 * and then waits up to six seconds on a DelayWait. CollectADL reassembles the chunks, taking the
 * total length and a timestamp from the first chunk's header, and releases the wait once all bytes
 * arrive. The shared pointer, succeeded and ongoing fields tie these steps together, and only one
 * retrieval may run at a time.
 */
using BLE;
using Common.Logging;
using System;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNReadADL : PlatformProperty
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNReadADL>();

        /// <summary>
        /// Created in Initialize, so Read and Disconnected expect Initialize to have run first.
        /// </summary>
        private DelayWait adlRead;
        private int pointer = 0;
        private Byte[] adl;
        private bool initialized = false;

        public UInt16 Timestamp { get; internal set; }

        public override Task Initialize(IHIPlatform platform, string name, Guid uuid = default(Guid))
        {
            adlRead = new DelayWait(platform.Device);
            return base.Initialize(platform, name, uuid);
        }

        private bool succeeded;
        private bool ongoing;

        public override Task<byte[]> Read()
        {
            if (!initialized)
            {
                initialized = true;
                // Subscribed only on the first Read, so repeated reads do not add duplicate
                // handlers.
                OnPropertyChanged += new PropertyChanged(CollectADL);
            }
            return base.Read();
        }

        /// <summary>
        /// Read ADL data. Will throw if reading fails
        /// </summary>
        public override async Task<byte[]> InternalRead()
        {
            if (!ongoing)
            {
                ongoing = true;
    
                // Reset so that the next notification is treated as the first chunk and its header
                // is parsed.
                pointer = 0;

                try
                {
                    // If reading isn't completed within 6 sec then it failed
                    succeeded = false;

                    // Start ADL Read
                    await InternalWrite(new byte[1] { 1 });

                    // CollectADL calls Continue on this same DelayWait when assembly finishes or
                    // fails; succeeded decides the outcome, whatever ended the wait.
                    await adlRead.Delay(6_000);
                    
                    if (!succeeded) throw new BLEDeviceException(platform.Device, "Failed reading ADL");
                }
                finally
                {
                    // Cleared on both paths so that a failed read leaves the object ready for
                    // another attempt.
                    pointer = 0;
                    ongoing = false;
                }
            }
            else
            {
                // A second call while a retrieval is running throws instead of sharing the
                // transfer.
                throw new BLEDeviceException(platform.Device, "ADL is already being retrieved");
            }
            return internalData;
        }

        private void CollectADL(IHIProperty property)
        {
            try
            {
                // The header is little-endian: bytes 0-1 give the length of everything after them,
                // and bytes 2-3 give the timestamp. For example, 0A 00 makes a 12-byte buffer, and
                // once assembly ends the 4 header bytes are dropped, leaving 8 payload bytes.
                if (pointer == 0 && internalData.Length >= 4)
                {
                    int length = ((internalData[1] & 0xff) << 8) | (internalData[0]);
                    adl = new byte[length + 2];
                    Timestamp = (ushort)(((internalData[3] & 0xff) << 8) | (internalData[2]));
                }

                // If a chunk would run past the buffer, CopyTo throws and the catch releases the
                // wait with succeeded still false.
                internalData.CopyTo(adl, pointer);
                pointer += internalData.Length;

                if (pointer == adl.Length)
                {
                    pointer = 0;
                    // internalData is replaced by the payload after the 4-byte header, and
                    // InternalRead returns it.
                    internalData = new byte[adl.Length - 4];
                    Array.Copy(adl, adl.Length - internalData.Length, internalData, 0, internalData.Length);

                    logger.Trace("Got ADL {0} : {1}", internalData.Length, new LogArgumentDeferred(() => BitConverter.ToString(internalData)));
                    succeeded = true;
                    adlRead.Continue();
                }
            }
            catch (Exception)
            {
                // Released before rethrowing so that InternalRead does not sit out the full six
                // seconds, and it then reports failure.
                adlRead.Continue();
                throw;
            }
        }

        internal override void Disconnected()
        {
            base.Disconnected();
            // Interrupts the DelayWait that InternalRead may be waiting on.
            adlRead.Interrupt();
        }

        public override bool PreventNotification
        {
            // Returns false so notifications are not suppressed; CollectADL only gets data through
            // them.
            get { return false; }
        }

        public override string ToString()
        {
            return "Advanced Data Logging";
        }

        public void UnitTest_SetTimestamp(UInt16 timestamp)
        {
            Timestamp = timestamp;
        }
    }
}
