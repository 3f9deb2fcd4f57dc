// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothSocket, an L2CAP channel.
using System.IO;

namespace Android.Bluetooth
{
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        internal BluetoothSocket()
        {
        }

        public Stream InputStream { get; }

        public Stream OutputStream { get; }

        /// <summary>
        /// No device is in range to answer, so the connect fails as Java's does.
        /// </summary>
        public void Connect()
        {
            throw new Java.IO.IOException("read failed, socket might closed or timeout");
        }
    }
}
