/*
 * Write-only property that forwards written bytes to a HandleBasedPlatform's command interface and
 * raises OnPropertyWritten afterwards; reading throws.
 */
using System;
using System.Threading.Tasks;

namespace BLE.HI
{
	public class PlatformCommand : IHIProperty
	{
		public event PropertyChanged OnPropertyChanged;

		public event PropertyChanged OnPropertyWritten;

	  public Guid UUID { get; private set; }

		byte[] data;
		HandleBasedPlatform platform;
		public Task<byte[]> Read()
		{
			throw new BLEDeviceException(platform.Device, "Cannot read on write only interface");
		}

		public async Task Write(byte[] data)
		{
			this.data = data;
			// The platform gets a clone, while Data keeps the caller's array; the event fires only
			// after the write completes without throwing.
			await platform.WriteDataToCommandInterface((byte[])data.Clone());
			if (OnPropertyWritten != null)
			{
				OnPropertyWritten(this);
			}
		}

		public Task Initialize(IHIPlatform platform, string name, Guid uuid)
		{
			Name = name;
			// Any platform that is not a HandleBasedPlatform leaves this null.
			this.platform = platform as HandleBasedPlatform;
		   UUID = uuid;
			return Task.FromResult<object>(null);
		}


		public IHIPlatform Platform
		{
			get { return this.platform; }
		}

		public bool PreventNotification => false;

		public string Name { get; private set; }
		public byte[] Data { get { return data; } }
		public bool Readable { get { return false; } }
		public bool Notifying { get { return false; } }
		public bool Writable { get { return true; } }
	}
}
