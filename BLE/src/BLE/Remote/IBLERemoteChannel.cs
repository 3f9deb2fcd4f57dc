/*
 * Command channel to a remote manager: it listens or connects on an IP and port, default 8080,
 * sends commands with an optional payload, and raises events.
 */
using System.Threading.Tasks;

namespace BLE.Remote
{
    public interface IBLERemoteChannel
    {
		ManagerState State { get; }

        event ManagerStateChanged OnManagerStateChanged;
        event BLEManagerData OnData;

        void StartListening(string ip, int port = 8080);

        void StopListening();

        Task Connect(string ip, int port = 8080);

        void Disconnect();

        void SendCommand(string command, byte[] payload = null);
    }
}
