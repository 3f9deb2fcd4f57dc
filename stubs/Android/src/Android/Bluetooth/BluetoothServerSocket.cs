// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothServerSocket, a listening L2CAP channel.
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    /// <summary>
    /// No device is in range to connect, so an accept waits until the socket is closed, then
    /// fails as Java's does.
    /// </summary>
    public sealed class BluetoothServerSocket : Java.Lang.Object
    {
        private readonly TaskCompletionSource<BluetoothSocket> _accepted = new TaskCompletionSource<BluetoothSocket>();

        internal BluetoothServerSocket(int psm)
        {
            Psm = psm;
        }

        public int Psm { get; }

        public Task<BluetoothSocket> AcceptAsync() => _accepted.Task;

        public void Close()
        {
            _accepted.TrySetException(new Java.IO.IOException("socket closed"));
        }
    }
}
