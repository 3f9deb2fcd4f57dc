/*
 * Acts as the front end of a firmware update: each call picks a GATT or L2CAP transfer
 * implementation and passes on its Progress and Completed events as its own. Start tears down any
 * earlier run, creates the implementation for the requested protocol, subscribes to it and then
 * awaits its Start. When the implementation reports completion, this wrapper stops and disposes it
 * before raising Completed. Subscribers therefore see the transfer already torn down.
 */
using CyveZo.App.Accessory.Device;
using CyveZo.App.Accessory.Enums;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using System;
using System.Threading.Tasks;

namespace CyveZo.App.Accessory.FirmwareUpdate
{
	public class AccessoryFirmwareUpdate : IAccessoryFirmwareUpdate
	{
		private BaseAccessoryFirmwareUpdate _accessoryFirmwareUpdateImplementation;
		private readonly AccessoryDevice _owner;

		public event EventHandler<bool> Completed;

		public event EventHandler<float> Progress;

		public AccessoryFirmwareUpdate(AccessoryDevice owner)
		{
			_owner = owner;
		}
		
		public async Task Start(BleProtocol bleProtocol, FirmwareUpdatePackageData firmwarePackage)
		{
			// Detaches and disposes any earlier implementation, so two transfers never report
			// through this wrapper at once.
			Stop();
			switch (bleProtocol)
			{
				case BleProtocol.GATT:
				{
					_accessoryFirmwareUpdateImplementation = new AccessoryFirmwareUpdateGatt(_owner);
					break;
				}

				case BleProtocol.L2CAP:
				{
					_accessoryFirmwareUpdateImplementation = new AccessoryFirmwareUpdateL2Cap(_owner);
					break;
				}
				default:
                    throw new NotImplementedException();
			}
			// Subscribing before Start means the progress raised once the certificate is sent is
			// already passed on.
			Attach();
			await _accessoryFirmwareUpdateImplementation.Start(firmwarePackage);
		}

		public void Stop()
		{
			Detach();
			// Stop may run again on an implementation that is already disposed; the base Dispose
			// ignores repeat calls through IsDisposed.
			_accessoryFirmwareUpdateImplementation?.Stop();
			_accessoryFirmwareUpdateImplementation?.Dispose();
		}

		private void AccessoryFirmwareUpdateImplementation_Progress(object sender, float e)
		{
			Progress?.Invoke(this, e);
		}

		private void AccessoryFirmwareUpdateImplementation_Completed(object sender, bool e)
		{
			Stop();
			Completed?.Invoke(this, e);
		}
		private void Attach()
		{
			if (_accessoryFirmwareUpdateImplementation != null)
			{
				_accessoryFirmwareUpdateImplementation.Completed += AccessoryFirmwareUpdateImplementation_Completed;
				_accessoryFirmwareUpdateImplementation.Progress += AccessoryFirmwareUpdateImplementation_Progress;
			}
		}
		private void Detach()
		{
			if (_accessoryFirmwareUpdateImplementation != null)
			{
				_accessoryFirmwareUpdateImplementation.Completed -= AccessoryFirmwareUpdateImplementation_Completed;
				_accessoryFirmwareUpdateImplementation.Progress -= AccessoryFirmwareUpdateImplementation_Progress;
			}
		}
	}
}
