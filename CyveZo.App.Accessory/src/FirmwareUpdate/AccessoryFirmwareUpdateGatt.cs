/*
 * Sends firmware certificate and image packets to the accessory by writing them, in fixed-size
 * pieces, to the owner's certificate or image characteristic.
 */
using System.Linq;
using System.Threading.Tasks;
using CyveZo.App.Accessory.Device;
using CyveZo.App.Accessory.Enums;
using BLE;

namespace CyveZo.App.Accessory.FirmwareUpdate {
	public class AccessoryFirmwareUpdateGatt : BaseAccessoryFirmwareUpdate
	{
		public override BleProtocol BleProtocol => BleProtocol.GATT;

		public AccessoryFirmwareUpdateGatt(AccessoryDevice owner) : base(owner){}

		protected override Task SendCertificateData(byte[] data)
		{
			return SendData(data, _owner.FwuCertCharacteristic);
		}

		protected override Task SendImageData(byte[] data)
		{
			return SendData(data, _owner.FwuImageDataCharacteristic);
		}


		private async Task SendData(byte[] data, IBLECharacteristics characteristic)
		{
			int offset = 0;
			// Size restriction on BL32M145F is 158 bytes
			int count = 157;
			// Writes pieces of 157 bytes in order and awaits each before the next. A 400-byte
			// packet goes out as 157, 157 and 86 bytes, and an empty packet sends nothing.
			while (offset < data.Length)
			{
				var chunk = data.Skip(offset).Take(count).ToArray();
				await characteristic.Write(chunk, true);

				offset += count;
			}
		}
	}
}
