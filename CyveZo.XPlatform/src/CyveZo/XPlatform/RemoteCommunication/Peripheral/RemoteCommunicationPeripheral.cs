/*
 * Answers remote requests that arrive on a channel. Each incoming text is deserialised into a
 * RemoteMessage and handed to the attached protocol, or answered with an error when no protocol is
 * attached. The reply is then serialised and sent back on the same channel. InitializeAsync
 * subscribes to the channel, StartAsync attaches the protocol and gives it SendAsync as its way to
 * send, and Dispose undoes both. The protocol field is the state shared between these calls and
 * the event handler.
 */
using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using CyveZo.XPlatform.RemoteCommunication.Domain.System;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral
{
    /// <summary>
    /// The phone's end of a remote fitting over a channel: once initialised it answers every
    /// request that arrives; until instruments are shared (StartAsync) the answers are failures.
    /// </summary>
    public class RemoteCommunicationPeripheral : IDisposable
    {
        private static readonly TimeSpan DefaultScanDuration = TimeSpan.FromSeconds(5);

        private readonly IRemoteChannel channel;
        private readonly LoggerBase logger;
        private readonly IRemoteCommunicationSerializer serializer;
        private readonly ISystemSettings settings;
        private RemoteCommunicationJalvivikPeripheral protocol;
        /// <summary>
        /// Keeps InitializeAsync from subscribing the handler more than once; Dispose resets it so
        /// the object can be initialised again.
        /// </summary>
        private bool initialized;

        /// <param name="settings">null for the defaults</param>
        public RemoteCommunicationPeripheral(IRemoteChannel channel, ILoggerFactory loggerFactory, IRemoteCommunicationSerializer serializer, ISystemSettings settings)
        {
            this.channel = channel ?? throw new ArgumentNullException(nameof(channel));
            this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            // The logger is null when no factory is passed, which is why every log call goes
            // through ?.
            logger = loggerFactory?.CreateLogger(typeof(RemoteCommunicationPeripheral));
            this.settings = settings;
        }

        public Task InitializeAsync()
        {
            if (!initialized)
            {
                channel.DataReceived += ChannelDataReceived;
                initialized = true;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shares the devices of central with the other end, through the protocol.
        /// </summary>
        public Task StartAsync(IBleCentral central, RemoteCommunicationJalvivikPeripheral protocol)
        {
            // The protocol gets the same send path as the replies, so its send failures are also
            // logged and swallowed.
            protocol.Attach(central, settings?.ScanDuration ?? DefaultScanDuration, SendAsync);
            this.protocol = protocol;
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            channel.DataReceived -= ChannelDataReceived;
            initialized = false;
            protocol?.Detach();
            protocol = null;
        }

        private async void ChannelDataReceived(object sender, DataReceivedEventArgs e)
        {
            RemoteMessage request;
            try
            {
                // Any failure here drops the message without a reply, since there is no Id to
                // answer.
                request = serializer.Deserialize(e.Data);
            }
            catch (Exception ex)
            {
                logger?.Log(LogLevel.Warn, ex, "Unreadable message on the " + channel.ChannelType + " channel");
                return;
            }
            // Read once, so the null check and the call see the same protocol even if the field
            // changes in between.
            var current = protocol;
            // The error reply copies Id, Command and DeviceId so the other end can match it to its
            // request.
            var response = current != null
                ? await current.HandleAsync(request)
                : new RemoteMessage { Id = request.Id, Command = request.Command, DeviceId = request.DeviceId, Error = "No instruments are shared" };
            await SendAsync(response);
        }

        /// <summary>
        /// Never throws: serialisation and send errors are only logged.
        /// </summary>
        private async Task SendAsync(RemoteMessage message)
        {
            try
            {
                await channel.SendAsync(serializer.Serialize(message));
            }
            catch (Exception ex)
            {
                logger?.Log(LogLevel.Error, ex, "Sending " + message.Command + " failed");
            }
        }
    }
}
