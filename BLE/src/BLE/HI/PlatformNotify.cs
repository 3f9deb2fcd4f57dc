/*
 * Notify-only property whose Data is set internally when a reply arrives. Setting Data raises
 * OnPropertyChanged and signals a manual-reset event that WaitForResponse waits on. Read and Write
 * always throw.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace BLE.HI
{
	public class PlatformNotify : IHIProperty
	{
		public event PropertyChanged OnPropertyChanged;

		public event PropertyChanged OnPropertyWritten;

	   public Guid UUID { get; private set; }

		byte[] data;
		HandleBasedPlatform platform;

		public Task Initialize(IHIPlatform platform, string name, Guid uuid)
		{
			Name = name;
			this.platform = platform as HandleBasedPlatform;
		   UUID = uuid;
			return Task.FromResult<object>(null);
		}

		public string Name { get; private set; }
		public bool Readable { get { return false; } }
		public bool Notifying { get { return false; } }
		public bool Writable { get { return false; } }

		/// <summary>
		/// The event stays signalled after a reply until Reset is called. Reset must therefore
		/// precede the command whose reply is awaited, or an earlier reply ends the wait at once.
		/// </summary>
		readonly ManualResetEvent resetEvent = new ManualResetEvent(false);

		public IHIPlatform Platform
		{
			get { return this.platform; }
		}

		public Task<byte[]> Read()
		{
			throw new BLEDeviceException(platform.Device, "Cannot read on notify only interface");
		}

		public Task Write(byte[] data)
		{
			throw new BLEDeviceException(platform.Device, "Cannot write on notify only interface");
		}

		public void Reset()
		{
			resetEvent.Reset();
		}

		public bool PreventNotification => false;

		/// <summary>
		/// The wait runs on a thread-pool thread so the caller is not blocked; the result is
		/// whatever Data holds when the wait ends.
		/// </summary>
		public async Task<byte[]> WaitForResponse()
		{
			Debug.WriteLine("{0} wait for response", platform.Device.UUID);
			// Waits at most 25 seconds. On timeout it does not throw and returns null, as no
			// reply.
			return await Task.Run(() => (resetEvent.WaitOne(25000))) ? data : null;
		}

		public byte[] Data
		{
			get { return data; }
			internal set 
			{   
				data = value;
				if (OnPropertyChanged != null)
				{
					OnPropertyChanged(this);
				}
				// OnPropertyChanged handlers run before the signal, so they see the new data
				// before any waiter resumes.
				resetEvent.Set();
			}
		}
	}
}
