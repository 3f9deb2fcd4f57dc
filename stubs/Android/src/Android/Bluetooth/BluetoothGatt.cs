// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothGatt, a GATT connection to a device.
using System.Collections.Generic;

namespace Android.Bluetooth
{
    /// <summary>
    /// An operation starts only while the device's link is up, and the host's links never come up
    /// by themselves: there is no radio. Services hold what a discovery found; none ran.
    /// </summary>
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        internal BluetoothGatt(BluetoothDevice device)
        {
            Device = device;
        }

        public BluetoothDevice Device { get; }

        public IList<BluetoothGattService> Services { get; } = new List<BluetoothGattService>();

        private bool LinkUp => Device.ConnectionState == ProfileState.Connected;

        public bool DiscoverServices() => LinkUp;

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic) => LinkUp;

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic) => LinkUp;

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor) => LinkUp;

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) => LinkUp;

        public bool ReadRemoteRssi() => LinkUp;

        public bool RequestMtu(int mtu) => LinkUp;

        public void Disconnect()
        {
            Device.ConnectionState = ProfileState.Disconnected;
        }

        public void Close()
        {
            Disconnect();
        }

        /// <summary>
        /// Hidden, as in Android (reached through reflection): drops the cached services.
        /// </summary>
        private bool Refresh()
        {
            Services.Clear();
            return true;
        }
    }
}
