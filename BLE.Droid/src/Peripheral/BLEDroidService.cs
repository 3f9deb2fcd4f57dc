using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;

namespace BLE.Droid.Peripheral
{
	/// <summary>
	/// A service found by a discovery. Android discovers the characteristics with the services,
	/// so DiscoverCharacteristics only picks from them.
	/// </summary>
	internal class BLEDroidService : IBLEService
	{
		public BLEDroidService(BLEDroidDevice device, BluetoothGattService service)
		{
			Device = device;
			UUID = Guid.Parse(service.Uuid.ToString());
			Name = UUID.ToString();
			Characteristics = service.Characteristics
				.Select(c => (IBLECharacteristics)new BLEDroidCharacteristics(device, this, c))
				.ToList();
		}

		public Guid UUID { get; }

		public string Name { get; }

		public IBLEDevice Device { get; }

		public List<IBLECharacteristics> Characteristics { get; }

		/// <summary>
		/// A null or empty list gives all of them.
		/// </summary>
		public Task<List<IBLECharacteristics>> DiscoverCharacteristics(List<Guid> characteristicsUUID = null)
		{
			return Task.FromResult(Characteristics
				.Where(c => characteristicsUUID == null || characteristicsUUID.Count == 0 || characteristicsUUID.Contains(c.UUID))
				.ToList());
		}
	}
}
