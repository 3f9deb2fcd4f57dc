/*
 * Serves remote channel requests against the Bluetooth central handed to Attach; before Attach and
 * after Detach, every request is answered as a failure. A Scan runs for the attached scan duration
 * and then asks the identity provider about each found device in turn. All other commands look the
 * device up by DeviceId among the central's found devices, so they work only on devices a scan
 * found. Subscribe hooks one handler per device, which forwards each notified value through the
 * attached send function; Detach unhooks them all and drops the central and the send function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider;

namespace CyveZo.XPlatform.RemoteCommunication.JALVIVIK
{
    /// <summary>
    /// Carries out the fitting software's requests on the phone's Bluetooth side: scans (answered
    /// with the identities of the hearing instruments found), connections, reads, writes, and
    /// subscriptions, whose values it passes on as Notify messages.
    /// </summary>
    public class RemoteCommunicationJalvivikPeripheral
    {
        private readonly IHearingInstrumentIdentityProvider provider;
        /// <summary>
        /// Devices whose ValueChanged is hooked; guarded by its own lock in Subscribe and Detach.
        /// </summary>
        private readonly HashSet<IBleDevice> subscribed = new HashSet<IBleDevice>();
        private IBleCentral central;
        private TimeSpan scanDuration;
        private Func<RemoteMessage, Task> send;

        public RemoteCommunicationJalvivikPeripheral(IHearingInstrumentIdentityProvider provider)
        {
            this.provider = provider;
        }

        internal void Attach(IBleCentral central, TimeSpan scanDuration, Func<RemoteMessage, Task> send)
        {
            this.central = central;
            this.scanDuration = scanDuration;
            this.send = send;
        }

        internal void Detach()
        {
            lock (subscribed)
            {
                foreach (var device in subscribed)
                {
                    device.ValueChanged -= DeviceValueChanged;
                }
                subscribed.Clear();
            }
            central = null;
            send = null;
        }

        /// <summary>
        /// The response to a request; a failure is answered, not thrown.
        /// </summary>
        internal async Task<RemoteMessage> HandleAsync(RemoteMessage request)
        {
            // Id, Command and DeviceId are copied so the fitting software can match the answer to
            // its request; Success stays false unless the end of the try is reached.
            var response = new RemoteMessage { Id = request.Id, Command = request.Command, DeviceId = request.DeviceId };
            try
            {
                if (central == null)
                {
                    throw new InvalidOperationException("No instruments are shared");
                }
                if (request.Command == "Scan")
                {
                    // An empty Service scans without a filter; a malformed one makes Uuid.Parse
                    // throw, which the catch turns into a failed answer.
                    var services = string.IsNullOrEmpty(request.Service) ? new Uuid[0] : new[] { Uuid.Parse(request.Service) };
                    await central.StartScanning(scanDuration, ScanType.Active, services);
                    response.Devices = new List<HearingInstrumentIdentity>();
                    // Takes a snapshot of the found devices before the awaits; identities are
                    // fetched one at a time, in scan order.
                    foreach (var found in central.FoundDevices.ToList())
                    {
                        response.Devices.Add(await provider.GetHearingInstrumentIdentity(found));
                    }
                }
                else
                {
                    // A device that the last scan did not report fails the request, so a Connect
                    // or Read needs a Scan first.
                    var device = central.FoundDevices.FirstOrDefault(d => d.DeviceId == request.DeviceId)
                        ?? throw new InvalidOperationException("No device " + request.DeviceId + " was found");
                    switch (request.Command)
                    {
                        case "Connect":
                            await device.ConnectAsync();
                            break;
                        case "Disconnect":
                            await device.DisconnectAsync();
                            break;
                        case "Read":
                            response.Data = Convert.ToBase64String(await device.ReadAsync(Uuid.Parse(request.Service), Uuid.Parse(request.Characteristic)));
                            break;
                        case "Write":
                            // A null Data is written as zero bytes.
                            await device.WriteAsync(Uuid.Parse(request.Service), Uuid.Parse(request.Characteristic), Convert.FromBase64String(request.Data ?? ""), request.WithResponse);
                            break;
                        case "Subscribe":
                            Subscribe(device);
                            await device.SubscribeAsync(Uuid.Parse(request.Service), Uuid.Parse(request.Characteristic));
                            break;
                        default:
                            throw new NotSupportedException("Unknown command " + request.Command);
                    }
                }
                response.Success = true;
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.Error = ex.Message;
            }
            return response;
        }

        private void Subscribe(IBleDevice device)
        {
            lock (subscribed)
            {
                // Add returns false for a device already in the set, so subscribing to a second
                // characteristic does not hook a second handler, which would send each Notify
                // twice.
                if (subscribed.Add(device))
                {
                    device.ValueChanged += DeviceValueChanged;
                }
            }
        }

        private void DeviceValueChanged(object sender, CharacteristicValueEventArgs e)
        {
            // Reads send once into a local so that Detach clearing it between the check and the
            // call cannot cause a null call; the returned task is not awaited, and Id stays 0 as
            // Notify messages require.
            var notify = send;
            notify?.Invoke(new RemoteMessage
            {
                Command = "Notify",
                DeviceId = ((IBleDevice)sender).DeviceId,
                Service = e.Service.ToString(),
                Characteristic = e.Characteristic.ToString(),
                Data = Convert.ToBase64String(e.Value ?? new byte[0]),
                Success = true,
            });
        }
    }
}
