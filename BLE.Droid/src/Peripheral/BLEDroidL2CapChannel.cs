/*
 * Wraps an L2CAP socket that is already connected, keeping its PSM and handing out the socket's
 * own input and output streams.
 */
using System.IO;
using System.Threading.Tasks;
using Android.Bluetooth;

namespace BLE.Droid.Peripheral
{
	/// <summary>
	/// A connected L2CAP channel: the streams are the socket's.
	/// </summary>
	internal class BLEDroidL2CapChannel : IBLEL2CAPChannel
	{
		private readonly BluetoothSocket _socket;

		public BLEDroidL2CapChannel(int psm, BluetoothSocket socket)
		{
			PSM = psm;
			_socket = socket;
		}

		public int PSM { get; }

		public Task<Stream> OpenInputStream()
		{
			// Completes at once, because the socket connected before this channel was made, so
			// there is nothing to wait for.
			return Task.FromResult(_socket.InputStream);
		}

		public Task<Stream> OpenOutputStream()
		{
			return Task.FromResult(_socket.OutputStream);
		}
	}
}
