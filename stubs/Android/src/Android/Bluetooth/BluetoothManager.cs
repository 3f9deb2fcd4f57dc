// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothManager, the host's Bluetooth service.
using System.Collections.Generic;
using System.Linq;

namespace Android.Bluetooth
{
    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal BluetoothManager()
        {
        }

        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();

        /// <summary>
        /// As Android's GATT service: the bonded devices and those with a link, in the states
        /// asked for.
        /// </summary>
        public IList<BluetoothDevice> GetDevicesMatchingConnectionStates(ProfileType profile, int[] states) =>
            BluetoothPeripheral.All()
                .Where(p => p.BondState == Bond.Bonded || p.ConnectionState == ProfileState.Connected)
                .Where(p => states.Contains((int)p.ConnectionState))
                .Select(p => Adapter.GetRemoteDevice(p.Address))
                .ToList();

        public ProfileState GetConnectionState(BluetoothDevice device, ProfileType profile) => device.ConnectionState;
    }
}
