/*
 * Implements the remote BLE channel by passing commands and data as JSON messages over a message
 * receiver on the remote fitting data channel. Outgoing commands are wrapped in ProxyData and
 * sent, and incoming messages are parsed back into ProxyData and raised through OnData. The
 * connection, listening and manager-state members do nothing beyond reporting a powered-on state.
 * TransferTrustedBondInformation moves one instrument's stored trusted bond information between
 * device storage and a JSON-serializable object.
 */
namespace Gandalf.OpenTok
{
    using System;
    using System.Threading.Tasks;
    using BLE;
    using BLE.Remote;
    using global::Common;
    using global::Common.Logging;
    using static global::Common.Logging.LogProvider;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;
    using SignalProtocol;

    public class ProxyData
    {
        [JsonProperty("command")]
        public string Command { get; set; }

        /// <summary>
        /// Json.NET writes a byte array as a base64 string and reads it back the same way.
        /// </summary>
        [JsonProperty("data")]
        public byte[] Data { get; set; }
    }

    public class TransferTrustedBondInformation
    {
        /// <summary>
        /// Private, but the JsonProperty attribute makes Json.NET include it when serializing and
        /// fill it when deserializing.
        /// </summary>
        [JsonProperty("id")]
        private Guid InstrumentUUID { get; set; }

        [JsonProperty("tbi")]
        private BLE.HI.TrustedBondInformation TrustedBondInformation { get; set; }

        public static TransferTrustedBondInformation FromDeviceStorage(Guid instrumentID)
        {
            var tbi = global::Model.DeviceStorage.GetInstance().GetTrustedBondInformation(instrumentID);
            if (tbi.HasValue)
            {
                return new TransferTrustedBondInformation() { InstrumentUUID = instrumentID, TrustedBondInformation = tbi.Value };
            }

            // Null when storage holds no bond information for this instrument.
            return null;
        }

        public async Task ToDeviceStorage()
        {
            var manager = await Singleton.Get<IBLEManager>();
            var ds = global::Model.DeviceStorage.GetInstance();

            // Any stored entry for the instrument is cleared before the transferred one is saved
            // under a device object that the BLE manager creates for the same id.
            ds.ClearTrustedBondInformation(this.InstrumentUUID);
            ds.SaveTrustedBondInformation(manager.CreateDevice(this.InstrumentUUID), this.TrustedBondInformation);
        }
    }

    class SignalProxyConnection : IBLERemoteChannel
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<SignalProxyConnection>();
        public IMessageCentral MessageCentral;
        private readonly IMessageReceiver BleMessageReceiver;

        public ManagerState State { get => ManagerState.PoweredOn; }

        public event ManagerStateChanged OnManagerStateChanged
        {
            // Handlers are discarded, so subscribers never hear of a state change; State stays
            // PoweredOn.
            add { }
            remove { }
        }

        public SignalProxyConnection(IMessageCentral messageCentral)
        {
            MessageCentral = messageCentral;

            BleMessageReceiver = new MessageReceiver(DataChannel.RemoteFittingData);
            BleMessageReceiver.OnMessageReceived += MessageReceiverBLE_OnMessageReceived;
        }

        private void MessageReceiverBLE_OnMessageReceived(string message)
        {
            ProxyData proxyData = JsonConvert.DeserializeObject<ProxyData>(message);

            // Missing data is logged as an empty dump, while OnData still receives the original
            // null.
            logger.Debug("> {0} {1}", proxyData.Command, new LogArgumentDeferred(() => BitConverter.ToString(proxyData.Data ?? new byte[0])));

            OnData?.Invoke(proxyData.Command, proxyData.Data);
        }

        public Task Connect(string ip, int port = 8080)
        {
            // Returns an already completed task, so awaiting Connect never waits.
            return Task.FromResult((object)null);
        }

        public void Disconnect()
        {
        }

        public void SendCommand(string command, byte[] payload = null)
        {
            // A null payload goes out as a JSON null in the data field.
            BleMessageReceiver.Send(JsonConvert.SerializeObject(new ProxyData() { Command = command, Data = payload }));
        }

        public void StartListening(string ip, int port = 8080)
        {
        }

        public void StopListening()
        {
        }

        public event BLEManagerData OnData;
    }
}
