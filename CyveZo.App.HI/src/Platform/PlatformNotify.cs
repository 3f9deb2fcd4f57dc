/*
 * A notify-only property: Read and Write always throw, and incoming values arrive through the
 * internal Data setter. That setter stores the value, raises OnPropertyChanged and signals an
 * event. WaitForResponse waits on that event, so a caller should call Reset before sending the
 * request it expects a reply to; otherwise a value set earlier satisfies the wait at once.
 */
namespace CyveZo.App.HI.Platform
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using CyveZo.App.BLE;

    /// <summary>
    /// Abstract class for notification interfaces
    /// (should probably be defined by an interface instead).
    /// </summary>
    public class PlatformNotify : IHIProperty
    {
        private byte[] data;        

        private HandleBasedPlatform platform;

        /// <summary>
        /// This is a manual-reset event, so once set it stays signalled for every waiter until
        /// Reset is called.
        /// </summary>
        private ManualResetEvent resetEvent = new ManualResetEvent(false);

        public event PropertyChanged OnPropertyChanged;

        public event PropertyChanged OnPropertyWritten;

        public Guid UUID { get; private set; }

        public Task Initialize(IHIPlatform platform, string name, Guid uuid)
        {
            this.Name = name;
            this.platform = platform as HandleBasedPlatform;
            this.UUID = uuid;

            return Task.FromResult<object>(null);
        }

        public string Name { get; private set; }

        public bool Readable => false;

        public bool Notifying => false;

        public bool Writable => false;

        public IHIPlatform Platform => this.platform;

        public Task<byte[]> Read()
        {
            throw new BLEDeviceException(this.platform.Device, "Cannot read on notify only interface");
        }

        public Task Write(byte[] data)
        {
            throw new BLEDeviceException(this.platform.Device, "Cannot write on notify only interface");
        }

        public void Reset()
        {
            this.resetEvent.Reset();
        }

        public bool PreventNotification => false;

        /// <summary>
        /// Waits up to 25 s. On timeout it returns null, as no reply, and does not throw.
        /// </summary>
        public async Task<byte[]> WaitForResponse()
        {
            // The blocking wait runs on a pool thread so the async caller is not blocked; if the
            // event is already set, the stored data comes back at once.
            return await Task.Run<bool>(() => this.resetEvent.WaitOne(25000)) ? this.data : null; //should be enough..
        }

        public byte[] Data
        {
            get
            {
                return this.data;
            }

            internal set
            {
                this.data = value;
                if (this.OnPropertyChanged != null)
                {
                    this.OnPropertyChanged(this);
                }

                // The event is set only after the value is stored and the handlers have run, so a
                // woken waiter reads the new value.
                this.resetEvent.Set();
            }
        }
    }
}
