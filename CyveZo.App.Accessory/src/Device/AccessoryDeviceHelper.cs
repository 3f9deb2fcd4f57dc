/*
 * Reads and writes fixed-position fields in a device's raw configuration block.
 * GetAccessorySettings decodes the whole block into an AccessorySettings, calling
 * GetValueFromByteArray once per field at the offsets in AccessorySettingsConfiguration.
 * UpdateByteArray, together with GetBytesFromValue, writes one value back into a block in place.
 * Reads and writes both skip a field whose range runs past the end of the array.
 */
using System;
using System.Text;
using CyveZo.App.Accessory.DataModels;

namespace CyveZo.App.Accessory.Device
{
    public static class AccessoryDeviceHelper
    {
        public static AccessorySettings GetAccessorySettings(byte[] configurationData)
        {
            // Null or empty input yields null, but a non-empty block that is too short still
            // produces settings, with each missing field read as false, 0 or null. For example, a
            // 30-byte block gives a null device name, volume 0 and delay 0.
            if (configurationData == null || configurationData.Length < 1)
            {
                return null;
            }

            var streaming = Convert.ToBoolean(GetValueFromByteArray<byte>(configurationData, AccessorySettingsConfiguration.StreamModeReadStart, AccessorySettingsConfiguration.StreamModeReadLength));
            var encryptionEnabled = Convert.ToBoolean(GetValueFromByteArray<byte>(configurationData, AccessorySettingsConfiguration.BigEncryptionEnabledReadStart, AccessorySettingsConfiguration.BigEncryptionEnabledReadLength));
            // Fixed-width text fields are padded with zero bytes, which Trim removes from both
            // ends.
            var deviceName = GetValueFromByteArray<string>(configurationData, AccessorySettingsConfiguration.DeviceNameReadStart, AccessorySettingsConfiguration.DeviceNameReadLength)?.Trim('\0');
            var volume = Convert.ToInt32(GetValueFromByteArray<sbyte>(configurationData, AccessorySettingsConfiguration.VolumeReadStart, AccessorySettingsConfiguration.VolumeReadLength)); // Convert sbyte to int
            var soundDelay = Convert.ToInt32(GetValueFromByteArray<ushort>(configurationData, AccessorySettingsConfiguration.DelayReadStart, AccessorySettingsConfiguration.DelayReadLength)); // Convert ushort to int
            var broadcastCode = GetValueFromByteArray<string>(configurationData, AccessorySettingsConfiguration.BroadcastCodeReadStart, AccessorySettingsConfiguration.BroadcastCodeReadLength)?.Trim('\0');

            return new AccessorySettings(streaming, encryptionEnabled, soundDelay, deviceName, volume, broadcastCode);
        }

        public static T GetValueFromByteArray<T>(byte[] data, int start, int length)
        {
            if (data.Length < start + length)
            {
                return default(T);
            }

            // Unwrapping Nullable lets T be, for example, byte? and still take the byte case.
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            TypeCode typeCode = Type.GetTypeCode(type);

            switch (typeCode)
            {
                case TypeCode.Byte:
                    return (T)Convert.ChangeType(data[start], typeof(T));
                case TypeCode.SByte:
                    // Two bytes are read as a char, and the cast to sbyte keeps only its low byte.
                    // On a little-endian platform, 0xF4 at start therefore gives -12.
                    return (T)Convert.ChangeType((sbyte)BitConverter.ToChar(data, start), typeof(T));
                case TypeCode.UInt16:
                    // Multi-byte numbers use the platform byte order; on little-endian, the bytes
                    // 0x78 0x00 give 120.
                    return (T)Convert.ChangeType(BitConverter.ToUInt16(data, start), typeof(T));
                case TypeCode.Int16:
                    return (T)Convert.ChangeType(BitConverter.ToInt16(data, start), typeof(T));
                case TypeCode.Boolean:
                    return (T)Convert.ChangeType(BitConverter.ToBoolean(data, start), typeof(T));
                case TypeCode.String:
                    // Decodes exactly length bytes, including any zero padding.
                    return (T)Convert.ChangeType(Encoding.UTF8.GetString(data, start, length), typeof(T));
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Mutates the array passed in and returns that same array, so calls can be chained. When
        /// the field would run past the end, nothing is written.
        /// </summary>
        public static byte[] UpdateByteArray<T>(this byte[] byteArray, int start, int length, T updateValue)
        {
            if (byteArray.Length < start + length)
            {
                return byteArray;
            }

            var updateBytes = GetBytesFromValue(updateValue);
            var adjustedUpdateBytes = new byte[length];
            // Shorter values are zero-padded to the field width, so writing "ABC" into the 21-byte
            // name field leaves 18 zero bytes after it. Longer values are cut to their first
            // length bytes.
            if (updateBytes.Length < length)
            {
                Array.Copy(updateBytes, 0, adjustedUpdateBytes, 0, updateBytes.Length);
            } else {
                adjustedUpdateBytes = updateBytes;
            }         
            Array.Copy(adjustedUpdateBytes, 0, byteArray, start, length);

            return byteArray;
        }

        private static byte[] GetBytesFromValue<T>(T typeValue)
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            TypeCode typeCode = Type.GetTypeCode(type);

            switch (typeCode)
            {
                case TypeCode.Byte:
                    // Byte and sbyte are widened to short, giving two bytes. With a one-byte field
                    // only the first is copied, which is the low byte on little-endian.
                    return BitConverter.GetBytes((short)Convert.ToByte(typeValue));
                case TypeCode.SByte:
                    return BitConverter.GetBytes((short)Convert.ToSByte(typeValue));
                case TypeCode.UInt16:
                    return BitConverter.GetBytes(Convert.ToUInt16(typeValue));
                case TypeCode.Int16:
                    return BitConverter.GetBytes(Convert.ToInt16(typeValue));
                case TypeCode.Boolean:
                    return BitConverter.GetBytes(Convert.ToBoolean(typeValue));
                case TypeCode.String:
                    return Encoding.UTF8.GetBytes(Convert.ToString(typeValue));
                default:
                    throw new NotImplementedException();
            }    
        }
    }
}
