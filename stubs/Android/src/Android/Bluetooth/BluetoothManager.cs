// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothManager, the host's Bluetooth service.
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal BluetoothManager()
        {
        }

        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();

        /// <summary>
        /// The adapter has no radio, so it knows no device in any state.
        /// </summary>
        public IList<BluetoothDevice> GetDevicesMatchingConnectionStates(ProfileType profile, int[] states) =>
            new List<BluetoothDevice>();

        public ProfileState GetConnectionState(BluetoothDevice device, ProfileType profile) => device.ConnectionState;
    }
}
