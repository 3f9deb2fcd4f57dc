// Stand-in for Mono.Android (not served): Android.Bluetooth.IBluetoothProfile, a Bluetooth profile's proxy, and the listener that receives it.
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public interface IBluetoothProfile
    {
        IList<BluetoothDevice> ConnectedDevices { get; }
    }

    public interface IBluetoothProfileServiceListener
    {
        void OnServiceConnected(ProfileType profile, IBluetoothProfile proxy);

        void OnServiceDisconnected(ProfileType profile);
    }
}
