/*
 * Simulates a BLE scan for instruments that are already connected. RemoteDeviceBLEManager ignores
 * the scan parameters. Through the invoker, it turns each instrument in the list given at
 * construction into a discovered device, whose advertisement package comes from the connection
 * manager's platform binding. RemoteDeviceIdentityProvider, which the manager creates for itself,
 * takes charging state and private label from the hearing model rather than from scan data.
 * WebRTCRemoteChannel carries fitting data as strings over a message central's RemoteFittingData
 * channel in both directions.
 */
using BLE.XPlatform.RemoteCommunication;
using Common;
using Common.Logging;
using Model;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gandalf
{
    class RemoteDeviceBLEManager : XBLEManager
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<RemoteDeviceBLEManager>();

        IXBLEInvoker _invoker;
        IReadOnlyList<IHearingInstrument> _connectedInstruments;

        public RemoteDeviceBLEManager(BLE.IBLEManager aManager, IXBLEInvoker aInvoker, IReadOnlyList<IHearingInstrument> connectedInstruments)
            : base(aManager, aInvoker)
        {
            _invoker = aInvoker;
            _connectedInstruments = connectedInstruments;
        }

        /// <summary>
        /// duration, scanType and uuids are not used; every call reports from the whole connected
        /// list.
        /// </summary>
        public async override Task StartScanning(TimeSpan duration, ScanType scanType, params Uuid[] uuids)
        {
            logger.Trace("RemoteDeviceBLEManager::StartScanning");
            // Clears prior results so that each scan holds only what RunLater delivers for this
            // call.
            ClearDiscoveredDevices();
            await RunLater();
        }

        Task RunLater()
        {
            return _invoker.Invoke(new IXBLAction<Task>(async () =>
            {
                // Yields so the rest runs as a continuation instead of synchronously inside the
                // Invoke call.
                await Task.Yield();
                var connectionManager = await Singleton.Get<IConnectionManager>();
                logger.Trace("_connectedInstruments.Count = {0}", _connectedInstruments.Count);
                foreach (var hi in _connectedInstruments)
                {
                    logger.Trace("Delivering {0} side instrument", hi.Side);
                    // Guid.Parse throws FormatException if an instrument's UUID is not a valid
                    // GUID string, which stops delivery of the remaining instruments.
                    var device = manager.CreateDevice(Guid.Parse(hi.UUID));
                    var platformBinding = connectionManager.GetHIPlatformBindingForHI(hi);
                    // Instruments without a platform binding are skipped and never appear as
                    // discovered.
                    if (platformBinding != null)
                    {
                        var package = platformBinding.CreateBLEAdvertisementPackage();
                        // Each device is reported with the fixed value -30 in place of a measured
                        // reading.
                        HandleFoundScannedDevice(device, package, -30);
                    }
                }
            }));
        }

        public override IHearingInstrumentIdentityProvider CreateIdentityProvider()
        {
            return new RemoteDeviceIdentityProvider(this);
        }

        public override Task StopScanning()
        {
            return base.StopScanning();
        }
    }

    /// <summary>
    /// When ble device is found didn't send PrivateLabelId
    /// </summary>
    public class RemoteDeviceIdentityProvider : XBLEHearingInstrumentProvider
    {
        public RemoteDeviceIdentityProvider(XBLEManager manager) : base(manager)
        {

        }
        /// <summary>
        /// The isCharging and privateLabel arguments are replaced with values from the matching
        /// instrument in the current hearing system. The device must match one of those instruments
        /// for this to work.
        /// </summary>
        public async override Task<HearingInstrumentIdentity> CreateHearingInstrumentIdentity(IBleDevice device, bool isCharging, int privateLabel)
        {
            var hi = await FindInstrumentFromIBleDevice(device);
            isCharging = (hi.BatteryChargerState == HIBatteryChargerState.Charging);
            privateLabel = hi.Info.PrivateLabelId;
            return await base.CreateHearingInstrumentIdentity(device, isCharging, privateLabel);
        }

        private async Task<IHearingInstrument> FindInstrumentFromIBleDevice(IBleDevice device)
        {
            var model = await Singleton.Get<IHearingModel>();
            // Matches with ordinal, case-sensitive string equality between UUID and the device
            // id's string form, so both must use the same formatting.
            return model.CurrentHearingSystem.HearingInstruments.FirstOrDefault(i => i.UUID == device.DeviceId.ToString());
        }
    }

    class WebRTCRemoteChannel : CyveZo.XPlatform.RemoteCommunication.Contracts.IRemoteChannel
    {
        OpenTok.SignalProtocol.IMessageCentral central;
        public WebRTCRemoteChannel(OpenTok.SignalProtocol.IMessageCentral central)
        {
            this.central = central;
        }

        /// <summary>
        /// Entry point for incoming data. It raises DataReceived only when a handler is attached;
        /// otherwise the data is dropped.
        /// </summary>
        internal void GotData(string data)
        {
            DataReceived?.Invoke(this, new CyveZo.XPlatform.RemoteCommunication.Contracts.DataReceivedEventArgs(data));
        }

        public string ChannelType => OpenTok.SignalProtocol.DataChannel.RemoteFittingData.ToString();

        public event EventHandler<CyveZo.XPlatform.RemoteCommunication.Contracts.DataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Returns an already completed task as soon as central.Send returns, so awaiting it waits
        /// for nothing beyond that call.
        /// </summary>
        public Task SendAsync(string data)
        {
            central.Send(OpenTok.SignalProtocol.DataChannel.RemoteFittingData, data);
            return Task.FromResult<object>(null);
        }
    }

}
