/*
 * Concrete device for the TvStreamer3 accessory type, reporting that it has no battery. Like the
 * other device classes, it has a JSON constructor taking cached fields and a constructor taking a
 * live BLE device, both forwarding unchanged to AccessoryDevice.
 */
using System;
using System.Collections.Generic;
using CyveZo.App.Accessory.Managers;
using CyveZo.App.Accessory.Scanning;
using BLE;
using Newtonsoft.Json;

namespace CyveZo.App.Accessory.Device
{
	public class TvStreamer3 : AccessoryDevice
	{
		public override bool? HasBattery => false;
		
		[JsonConstructor]
		internal TvStreamer3(string name, Guid uuid, byte[] configurationCache, AccessoryAdvertisementPackage advertisementPackage, List<byte[]> bondingListCache, bool isDemoDevice = false) : base(name, uuid, configurationCache, advertisementPackage, bondingListCache, isDemoDevice)
		{
		}

		internal TvStreamer3(IAccessoryManager owner, IBLEDevice bleDevice, AccessoryAdvertisementPackage advertisementPackage, bool isDemoDevice = false) : base(owner, bleDevice, advertisementPackage, isDemoDevice)
		{
		}
	}
}
