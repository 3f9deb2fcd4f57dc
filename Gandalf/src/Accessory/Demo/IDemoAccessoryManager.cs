namespace Gandalf.Accessory.Demo
{
	#nullable enable

	using CyveZo.App.Accessory;
	using CyveZo.App.Accessory.Device;
	using CyveZo.App.Accessory.Enums;
	using CyveZo.App.Accessory.Scanning;
	using System;

	/// <summary>
	/// Supplies demo accessories that stand in for real ones in the pairing and accessory flows.
	/// </summary>
	public interface IDemoAccessoryManager
	{
		event EventHandler<IAccessoryDevice>? DemoDeviceMagicPaired;
		event EventHandler<IAccessoryDevice>? DemoDeviceRemoved;
		event EventHandler? DemoDevicesRemoved;
		event EventHandler<IAccessoryDevice>? DemoDeviceRenamed;

		bool DemoDevicesAvailable { get; }

		/// <summary>
		/// Returns null when no unpaired demo device of that type is left.
		/// </summary>
		DemoBleDevice? GetFirstAvailableUnpairedDemoBleDevice(AccessoryType accessoryType);
		/// <summary>
		/// Returns null when no advertisement package can be produced for that device.
		/// </summary>
		AccessoryAdvertisementPackage? GetDemoAccessoryAdvertisementPackage(AccessoryType accessoryType, DemoBleDevice demoBleDevice);

		/// <summary>
		/// Potentially displaces another demo device of the same type of accessory, i.e. only one HI+ can be added at a time.
		/// </summary>
		void MagicPairDemoDevice(IAccessoryDevice accessoryDevice);

		/// <summary>
		/// Raises DemoDevicesRemoved rather than one DemoDeviceRemoved per device.
		/// </summary>
		void RemoveAllDemoDevices();
		void RemoveHiStreamSource(IAccessoryDevice accessoryDevice);

		void InitDemoDevices();
	}
}
