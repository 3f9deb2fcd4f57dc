/*
 * Contract for a typed value on a platform, identified by UUID. Initialize binds it to a platform,
 * name and UUID. Read and Write move raw bytes, and the two events report changes and writes.
 */
using System;
using System.Threading.Tasks;
using BLE.HI;

namespace BLE.HI
{
    public delegate void PropertyChanged(IHIProperty property);

	 public delegate Task<T> SafeAction<T>();

    public interface IHIProperty
    {
		 event PropertyChanged OnPropertyChanged;
		 event PropertyChanged OnPropertyWritten;

		 IHIPlatform Platform { get; }
        string Name { get; }
		  byte[] Data { get; }
		  bool Readable { get; }
		  bool Notifying { get; }
        Guid UUID { get; }

        bool PreventNotification { get; }

		  Task<byte[]> Read();

		  bool Writable { get; }

        Task Write(byte[] data);

        Task Initialize(IHIPlatform platform, string name, Guid uuid);
    }
}
