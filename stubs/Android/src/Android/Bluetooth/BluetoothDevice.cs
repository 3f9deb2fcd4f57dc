// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothDevice, a remote device by address.
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Bluetooth
{
    /// <summary>
    /// What the phone knows of the device at this address: for one in range (see
    /// <see cref="BluetoothPeripheral"/>) its name, bond and link; for any other nothing.
    /// </summary>
    public sealed class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        private ProfileState _connectionState = ProfileState.Disconnected;

        internal BluetoothDevice(string address)
        {
            Address = address;
        }

        public string Address { get; }

        /// <summary>
        /// Null while no name was ever heard from the device.
        /// </summary>
        public string Name => Peripheral?.Name;

        public Bond BondState => Peripheral?.BondState ?? Bond.None;

        /// <summary>
        /// The state of the GATT link to the device; with no device in range the host sets it.
        /// </summary>
        internal ProfileState ConnectionState
        {
            get => Peripheral?.ConnectionState ?? _connectionState;
            set => _connectionState = value;
        }

        private BluetoothPeripheral Peripheral => BluetoothPeripheral.Find(Address);

        /// <summary>
        /// The services the phone learnt while bonding; null when it never bonded.
        /// </summary>
        public ParcelUuid[] GetUuids() => BondState == Bond.Bonded
            ? Peripheral.ServiceUuids.Select(u => new ParcelUuid(Java.Util.UUID.FromString(u.ToString()))).ToArray()
            : null;

        /// <summary>
        /// Starts bonding with a device in range that is not bonded; the bond state's broadcasts
        /// follow, bonding (11) now and bonded (12) once the device agreed.
        /// </summary>
        public bool CreateBond()
        {
            var peripheral = Peripheral;
            if (peripheral == null || peripheral.BondState != Bond.None)
            {
                return false;
            }
            peripheral.SetBond(this, Bond.Bonding);
            Task.Delay(100).ContinueWith(_ => peripheral.SetBond(this, Bond.Bonded));
            return true;
        }

        public BluetoothSocket CreateL2capChannel(int psm) => new BluetoothSocket();

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback) =>
            new BluetoothGatt(this, callback);

        /// <summary>
        /// The link comes up once the device is in range, and the callback hears it.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport) =>
            new BluetoothGatt(this, callback);
    }
}
