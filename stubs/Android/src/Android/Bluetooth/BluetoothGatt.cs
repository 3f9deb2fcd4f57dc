// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothGatt, a GATT connection to a device.
using System.Collections.Generic;
using System.Linq;

namespace Android.Bluetooth
{
    /// <summary>
    /// An operation starts only while the link is up; the link comes up when the device is in
    /// range (one the host attached, see <see cref="BluetoothPeripheral"/>), and each operation
    /// that starts gets exactly one answer on the callback. A device no one attached never comes
    /// up by itself: there its link state is whatever the host set. Services hold what a
    /// discovery found.
    /// </summary>
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback = null)
        {
            Device = device;
            Callback = callback;
            Peripheral = BluetoothPeripheral.Find(device.Address);
            Peripheral?.Open(this);
        }

        public BluetoothDevice Device { get; }

        public IList<BluetoothGattService> Services { get; } = new List<BluetoothGattService>();

        internal BluetoothGattCallback Callback { get; }

        internal BluetoothPeripheral Peripheral { get; }

        internal bool Up { get; set; }

        internal bool Closed { get; private set; }

        private bool LinkUp => Device.ConnectionState == ProfileState.Connected;

        public bool DiscoverServices() => Operate(() => {
            Peripheral.Discovered(this);
            Callback?.OnServicesDiscovered(this, GattStatus.Success);
        });

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic) => Operate(() => {
            var status = Peripheral.Read(BluetoothPeripheral.Id(characteristic.Service.Uuid), BluetoothPeripheral.Id(characteristic.Uuid), out var value);
            if (status == GattStatus.Success)
            {
                characteristic.Value = value;
            }
            Callback?.OnCharacteristicRead(this, characteristic, status);
        });

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var value = (byte[])characteristic.Value?.Clone();
            return Operate(() => {
                var status = Peripheral.Write(BluetoothPeripheral.Id(characteristic.Service.Uuid), BluetoothPeripheral.Id(characteristic.Uuid), value);
                Callback?.OnCharacteristicWrite(this, characteristic, status);
            });
        }

        /// <summary>
        /// A write of a client characteristic configuration switches the device's notifications
        /// for this link.
        /// </summary>
        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            var value = (byte[])descriptor.Value?.Clone();
            return Operate(() => {
                descriptor.Value = value;
                Callback?.OnDescriptorWrite(this, descriptor, GattStatus.Success);
            });
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) => LinkUp;

        public bool ReadRemoteRssi() => Operate(() => Callback?.OnReadRemoteRssi(this, Peripheral.Rssi, GattStatus.Success));

        public bool RequestMtu(int mtu) => Operate(() => Callback?.OnMtuChanged(this, Peripheral.AgreeMtu(mtu), GattStatus.Success));

        public void Disconnect()
        {
            Device.ConnectionState = ProfileState.Disconnected;
            Peripheral?.Close(this);
        }

        public void Close()
        {
            Closed = true;
            Disconnect();
        }

        /// <summary>
        /// Runs on the device when it is one the host attached, else only reports the link state.
        /// </summary>
        private bool Operate(System.Action answer) => Peripheral == null ? LinkUp : Peripheral.Operate(this, answer);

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
