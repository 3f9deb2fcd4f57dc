/*
 * Turns a cloud HearingInstrumentDataModel back into a HearingInstrumentInfo. It decodes the
 * base64 fields into bytes and packs the Bluetooth address into a 64-bit number. A null model
 * returns null.
 */
using System;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;

namespace Cloud.Extensions
{
    public static class HearingInstrumentDataModelExtensions
    {
        public static HearingInstrumentInfo ToInfo(this HearingInstrumentDataModel model)
        {
            if (model == null)
            {
                return null;
            }

            byte[] BTBytes = model.BTAddress.GetBytesFromBase64EncodedString();
            // Resizing to 8 bytes pads a shorter address with zero bytes and cuts off any bytes
            // past the eighth, so BitConverter always gets the 8 bytes it needs.
            Array.Resize(ref BTBytes, 8);
            // The byte order is the machine's. On a little-endian system, bytes 01 02 03 04 05 06
            // 00 00 give 0x060504030201.
            ulong BTAddress = BitConverter.ToUInt64(BTBytes, 0);

            return new HearingInstrumentInfo
            {
                BluetoothAddress = BTAddress,
                EarSide = model.EarSide.ToEarSide(),
                HIID = model.HIID.GetBytesFromBase64EncodedString(),
                FirmwareVersion = model.FirmwareVersion,
            };
        }
    }
}
