// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothGattService, a service of a GATT server.
using System.Collections.Generic;
using Java.Util;

namespace Android.Bluetooth
{
    public sealed class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics { get; } = new List<BluetoothGattCharacteristic>();
    }
}
