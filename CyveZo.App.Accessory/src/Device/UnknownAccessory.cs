/*
 * Fallback device built when the advertised type is Unknown or no advertisement package is
 * available. HasBattery returns null because the accessory type, and so whether it has a battery,
 * is not known. Both constructors forward unchanged to AccessoryDevice.
 */
using System;
using System.Collections.Generic;
using CyveZo.App.Accessory.Managers;
using CyveZo.App.Accessory.Scanning;
using BLE;
using Newtonsoft.Json;

namespace CyveZo.App.Accessory.Device
{
	public class UnknownAccessory : AccessoryDevice
	{
		public override bool? HasBattery => null;
		
		[JsonConstructor]
		internal UnknownAccessory(string name, Guid uuid, byte[] configurationCache, AccessoryAdvertisementPackage advertisementPackage, List<byte[]> bondingListCache, bool isDemoDevice = false) : base(name, uuid, configurationCache, advertisementPackage, bondingListCache, isDemoDevice)
		{
		}

		internal UnknownAccessory(IAccessoryManager owner, IBLEDevice bleDevice, AccessoryAdvertisementPackage advertisementPackage, bool isDemoDevice = false) : base(owner, bleDevice, advertisementPackage, isDemoDevice)
		{
		}
    }
}
