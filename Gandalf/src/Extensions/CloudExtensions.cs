using System;
using CyveZo.XPlatform.Helpers;

namespace Gandalf.Extensions
{
    /// <summary>
    /// Builds identifiers used for registrations in the cloud.
    /// </summary>
    static class CloudExtensions
    {
        const int CloudBluetoothAddressLength = 6;

        public static string GetCloudBluetoothAddress(this Model.IHearingInstrument hearingInstrument)
        {
            return hearingInstrument.Info.GetCloudBluetoothAddress();
        }

        /// <summary>
        /// Gets a unique id that shall be used in registrations in PScloud.
        /// </summary>
        public static string GetCloudBluetoothAddress(this Model.HearingInstrumentInfo info)
        {
            // BitConverter uses the platform's byte order. On little-endian devices the first six
            // bytes are the low-order ones; the upper two of the eight-byte value are dropped.
            byte[] bytes = BitConverter.GetBytes(info.BluetoothAddress);

            // Cloud services only wants the left-most 6 bytes
            Array.Resize(ref bytes, CloudBluetoothAddressLength);

            return bytes.GetBase64StringFromBytes();
        }

        public static string GetCloudBluetoothAddress(this Cloud.HearingInstrumentInfo info)
        {
            byte[] bytes = BitConverter.GetBytes(info.BluetoothAddress);

            // Cloud services only wants the left-most 6 bytes
            Array.Resize(ref bytes, CloudBluetoothAddressLength);

            return bytes.GetBase64StringFromBytes();
        }

        public static string GetCloudHIID(this Model.IHearingInstrument hearingInstrument)
        {
            return hearingInstrument.Info.GetCloudHIID();
        }

        /// <summary>
        /// Gets a unique id that shall be used in registrations in PScloud.
        /// </summary>
        public static string GetCloudHIID(this Model.HearingInstrumentInfo info)
        {
            // Encodes the raw HIID bytes as Base64 with no truncation.
            return info.HIID.GetBase64StringFromBytes();
        }

        public static string GetCloudHIID(this Cloud.HearingInstrumentInfo info)
        {
            return info.HIID.GetBase64StringFromBytes();
        }
    }
}
