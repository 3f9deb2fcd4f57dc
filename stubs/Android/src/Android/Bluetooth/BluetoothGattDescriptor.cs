// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothGattDescriptor, describes a characteristic.
using Java.Util;

namespace Android.Bluetooth
{
    public sealed class BluetoothGattDescriptor : Java.Lang.Object
    {
        /// <summary>
        /// The values of the client characteristic configuration descriptor.
        /// </summary>
        public static readonly byte[] EnableNotificationValue = { 0x01, 0x00 };
        public static readonly byte[] EnableIndicationValue = { 0x02, 0x00 };
        public static readonly byte[] DisableNotificationValue = { 0x00, 0x00 };

        internal BluetoothGattDescriptor(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        internal byte[] Value { get; set; }

        public bool SetValue(byte[] value)
        {
            Value = value;
            return true;
        }
    }
}
