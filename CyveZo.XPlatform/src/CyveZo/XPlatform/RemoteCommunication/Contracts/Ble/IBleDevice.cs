using System;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    /// <summary>
    /// A device a scan found, reached through the characteristics of its services.
    /// </summary>
    public interface IBleDevice
    {
        Guid DeviceId { get; }

        string Name { get; }

        /// <summary>
        /// Raised for the characteristics subscribed to.
        /// </summary>
        event EventHandler<CharacteristicValueEventArgs> ValueChanged;

        Task ConnectAsync();

        Task DisconnectAsync();

        Task<byte[]> ReadAsync(Uuid service, Uuid characteristic);

        Task WriteAsync(Uuid service, Uuid characteristic, byte[] data, bool withResponse);

        Task SubscribeAsync(Uuid service, Uuid characteristic);
    }
}
