/*
 * Converts a cloud hearing-instrument model back to the app's HearingInstrumentInfo, decoding the
 * base64 Bluetooth address and HIID and mapping the ear side. A null model gives null.
 */
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using System;
using Newtonsoft.Json;
using CyveZo.App.Common.Extensions;
using CyveZo.App.Cloud.Models;
using CyveZo.App.Common.Logging;

namespace CyveZo.App.Cloud.Extensions
{
    public static class HearingInstrumentDataModelExtensions
    {
        public static HearingInstrumentInfo ToInfo(this HearingInstrumentDataModel model)
        {
            if (model == null)
            {
                return null;
            }

            var btAddress = ConversionHelpers.GetBytesFromBase64EncodedString(model.BTAddress);
            // Resizing to 8 bytes pads a shorter address with trailing zeros, or truncates a
            // longer one, so that ToUInt64 always has 8 bytes to read. A 6-byte address gets two
            // zero bytes; on a little-endian machine the first decoded byte becomes the least
            // significant.
            Array.Resize(ref btAddress, 8);
            ulong value = BitConverter.ToUInt64(btAddress, 0);

            return new HearingInstrumentInfo
            {
                BluetoothAddress = value,
                EarSide = model.EarSide.ToEarSide(),
                HIID = ConversionHelpers.GetBytesFromBase64EncodedString(model.HIID),
                FirmwareVersion = model.FirmwareVersion
            };
        }
    }
}
