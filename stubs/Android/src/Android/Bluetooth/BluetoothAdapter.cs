// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothAdapter, the host's Bluetooth adapter.
using System.Collections.Generic;
using System.Threading;
using Android.Bluetooth.LE;

namespace Android.Bluetooth
{
    /// <summary>
    /// An adapter with no radio: it is switched on, and nothing is in range.
    /// </summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionConnectionStateChanged = "android.bluetooth.adapter.action.CONNECTION_STATE_CHANGED";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

        /// <summary>
        /// The last PSM handed out; LE dynamic PSMs start at 0x80.
        /// </summary>
        private int _lastPsm = 0x7F;

        internal BluetoothAdapter()
        {
        }

        public State State => State.On;

        /// <summary>
        /// The adapter of the host's Bluetooth service.
        /// </summary>
        public static BluetoothAdapter DefaultAdapter => ((BluetoothManager)App.Application.Context.GetSystemService(Content.Context.BluetoothService)).Adapter;

        /// <summary>
        /// The adapter is on already.
        /// </summary>
        public bool Enable() => true;

        public BluetoothLeScanner BluetoothLeScanner { get; } = new BluetoothLeScanner();

        public BluetoothDevice GetRemoteDevice(string address) => new BluetoothDevice(address);

        public BluetoothServerSocket ListenUsingL2capChannel() => new BluetoothServerSocket(Interlocked.Increment(ref _lastPsm));

        /// <summary>
        /// The host offers the hearing-aid profile only. Its proxy comes to the listener on the main
        /// thread; with no radio, no hearing aid is connected through it.
        /// </summary>
        public bool GetProfileProxy(Content.Context context, IBluetoothProfileServiceListener listener, ProfileType profile)
        {
            if (profile != ProfileType.HearingAid)
            {
                return false;
            }

            new OS.Handler(OS.Looper.MainLooper).Post(() => listener.OnServiceConnected(profile, new ProfileProxy()));
            return true;
        }

        public void CloseProfileProxy(ProfileType profile, IBluetoothProfile proxy)
        {
        }

        private sealed class ProfileProxy : Java.Lang.Object, IBluetoothProfile
        {
            public IList<BluetoothDevice> ConnectedDevices { get; } = new List<BluetoothDevice>();
        }
    }
}
