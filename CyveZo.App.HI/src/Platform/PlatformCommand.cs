/*
 * A write-only command property. Write records the data, sends a copy through the owning
 * handle-based platform's command interface and then raises OnPropertyWritten, while Read always
 * throws.
 */
namespace CyveZo.App.HI.Platform
{
    using System;
    using System.Threading.Tasks;

    using CyveZo.App.BLE;

    /// <summary>
    /// Base class for command interface properties.
    /// </summary>
    public class PlatformCommand : IHIProperty
    {
        private byte[] data;        

        private HandleBasedPlatform platform;

        public event PropertyChanged OnPropertyChanged;

        public event PropertyChanged OnPropertyWritten;

        public Guid UUID { get; private set; }

        public Task<byte[]> Read()
        {
            throw new BLEDeviceException(this.platform.Device, "Cannot read on write only interface");
        }

        public async Task Write(byte[] data)
        {
            this.data = data;
            // The platform receives a clone, so later changes to the caller's array do not alter
            // what was sent, but Data still refers to the caller's array.
            await this.platform.WriteDataToCommandInterface((byte[])data.Clone());
            if (this.OnPropertyWritten != null)
            {
                this.OnPropertyWritten(this);
            }
        }

        public Task Initialize(IHIPlatform platform, string name, Guid uuid)
        {
            this.Name = name;
            // The cast yields null for any platform that is not handle-based, and both Write and
            // Read use this field.
            this.platform = platform as HandleBasedPlatform;
            this.UUID = uuid;

            return Task.FromResult<object>(null);
        }

        public IHIPlatform Platform => this.platform;

        public bool PreventNotification => false;

        public string Name { get; private set; }

        public byte[] Data => this.data;

        public bool Readable => false;

        public bool Notifying => false;

        public bool Writable => true;
    }
}
