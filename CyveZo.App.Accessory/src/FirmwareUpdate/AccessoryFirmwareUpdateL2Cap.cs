/*
 * Sends firmware packets over an L2CAP channel instead of through characteristic writes.
 * Initialization reads the channel's PSM from the owner's characteristic, then opens the channel
 * and its streams. After that, certificate and image packets are both written whole to the output
 * stream, each under its own write timeout.
 */
using System;
using System.IO;
using System.Threading;
using CyveZo.App.Accessory.Device;
using CyveZo.App.Accessory.Enums;
using BLE;
using System.Threading.Tasks;

namespace CyveZo.App.Accessory.FirmwareUpdate {
	public class AccessoryFirmwareUpdateL2Cap : BaseAccessoryFirmwareUpdate
	{
		public override BleProtocol BleProtocol => BleProtocol.L2CAP;

		private IBLEL2CAPChannel _l2capChannel = null;

		private Stream _outputStream = null;

		private Stream _inputStream = null;

		// override the writeTimeout value, if writing a large firmware update to device has a delay to cause timeout.
		private readonly TimeSpan _writeTimeout = TimeSpan.FromSeconds(5.0);

		public AccessoryFirmwareUpdateL2Cap(AccessoryDevice owner) : base(owner){}


		protected override async Task Initialize()
		{
			// The base step negotiates the MTU and subscribes to status notifications before the
			// channel is opened.
			await base.Initialize();
			var psmValue = await ReadPsm();
			_l2capChannel = await _owner.BleDevice.OpenL2CAPChannel((int) psmValue);
			_outputStream = await _l2capChannel.OpenOutputStream();
			_inputStream = await _l2capChannel.OpenInputStream();
		}

		private async Task<byte> ReadPsm()
		{
			await _owner.FwuPSMCharacteristic.Read();
			// Only the first byte of the read value is used as the PSM.
			return _owner.FwuPSMCharacteristic.Data[0];
		}

		protected override Task SendCertificateData(byte[] data)
		{
			return SendData(data);
		}

		protected override Task SendImageData(byte[] data)
		{
			return SendData(data);
		}

		private async Task SendData(byte[] data)
		{
			// The token cancels the write if it has not finished after five seconds.
			var writeTimeoutTokenSource = new CancellationTokenSource(_writeTimeout);
			try
			{
				await _outputStream.WriteAsync(data, 0, data.Length, writeTimeoutTokenSource.Token);
			}
			catch (OperationCanceledException)
			{
				Logger.Error("Write operation timed out");
				// Rethrowing lets the base class catch the failure and end the update with an
				// error.
				throw;
			}

		}
		protected override void Dispose(bool disposing)
		{
			// Base cleanup unsubscribes from status notifications first; the channel and stream
			// references are cleared afterwards.
			base.Dispose(disposing);
			_l2capChannel = null;
			_outputStream = null;
			_inputStream = null;
		}
	}
}
