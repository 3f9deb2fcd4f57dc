// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothDevice, a remote device by address.
using Android.Content;
using Android.OS;

namespace Android.Bluetooth
{
    public sealed class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        internal BluetoothDevice(string address)
        {
            Address = address;
        }

        public string Address { get; }

        /// <summary>
        /// Null: no name was ever heard from the device.
        /// </summary>
        public string Name => null;

        public Bond BondState => Bond.None;

        /// <summary>
        /// The state of the GATT link to the device; with no radio it stays down.
        /// </summary>
        internal ProfileState ConnectionState { get; set; } = ProfileState.Disconnected;

        /// <summary>
        /// Null: the device's services have never been fetched.
        /// </summary>
        public ParcelUuid[] GetUuids() => null;

        /// <summary>
        /// No device answers, so bonding cannot start.
        /// </summary>
        public bool CreateBond() => false;

        public BluetoothSocket CreateL2capChannel(int psm) => new BluetoothSocket();

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback) =>
            new BluetoothGatt(this);

        /// <summary>
        /// The connection is pending for good: no device answers, so the callback hears nothing.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport) =>
            new BluetoothGatt(this);
    }
}
