using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static BLE.IBLEManager;

namespace BLE
{
	public delegate void DeviceNameChanged (IBLEDevice device);
	public delegate void DeviceStateChanged (IBLEDevice device);
	public delegate void DeviceBondStateChanged (IBLEDevice device);
	/// <summary>
	/// A remote BLE peripheral; Services is filled by DiscoverServices.
	/// </summary>
	public interface IBLEDevice
	{
		event DeviceStateChanged OnDeviceStateChanged;

		event RSSINotify OnRSSIReceived;

		event DeviceBondStateChanged OnDeviceBondStateChanged;

		event DeviceNameChanged OnDeviceNameChanged;

		string Name { get; }
		Guid UUID { get; }
		uint MTU { get; }

		BLEDeviceState State { get; }
		BLEBondState BondedState { get; }

		/// <summary>
		/// Whether the platform reconnects by itself after the link drops.
		/// </summary>
		bool ReconnectOnDisconnect { get; set; }

		List<IBLEService> Services { get; }
		/// <summary>
		/// Connect the specified timeout and autoConnect.
		/// </summary>
		/// <param name="timeout">Timeout in milliseconds (-1 no timeout).</param>
		/// <param name="autoConnect">If set to <c>true</c> will connect as soon as the device connects for Android.</param>
		Task<BLEDeviceState> Connect (int timeout = -1, bool autoConnect = true, CancellationToken cancellation = default(CancellationToken));

		Task<BLEDeviceState> Disconnect ();

		/// <summary>
		/// A null or empty list asks for all services.
		/// </summary>
		Task<List<IBLEService>> DiscoverServices (List<Guid> serviceUUIDs = default(List<Guid>));

		Task RefreshDeviceCache();

		Task<BLEBondState> CreateBond();

		/// <summary>
		/// Returns the MTU actually agreed, which can be lower than requested.
		/// </summary>
		Task<uint> RequestMTU(uint request);

		Task<IBLEL2CAPChannel> OpenL2CAPChannel(int psm);
	}
}
