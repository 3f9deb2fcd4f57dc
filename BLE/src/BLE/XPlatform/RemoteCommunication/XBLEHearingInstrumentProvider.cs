using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider;

namespace BLE.XPlatform.RemoteCommunication
{
    /// <summary>
    /// Tells who a device an <see cref="XBLEManager"/> found is, from what its advertisement says:
    /// a hearing instrument's advertisement carries its private label; nothing there tells whether
    /// it charges.
    /// </summary>
    public class XBLEHearingInstrumentProvider : IHearingInstrumentIdentityProvider, IDisposable
    {
        private XBLEManager manager;

        public XBLEHearingInstrumentProvider(XBLEManager manager)
        {
            this.manager = manager;
        }

        public Task<HearingInstrumentIdentity> GetHearingInstrumentIdentity(IBleDevice device)
        {
            var advertisement = manager?.AdvertisementOf(device);
            var privateLabel = advertisement is HIAdvertisementPackage hi ? hi.DeviceLabel : 0;
            return CreateHearingInstrumentIdentity(device, false, privateLabel);
        }

        public virtual Task<HearingInstrumentIdentity> CreateHearingInstrumentIdentity(IBleDevice device, bool isCharging, int privateLabel)
        {
            return Task.FromResult(new HearingInstrumentIdentity
            {
                DeviceId = device.DeviceId,
                Name = device.Name,
                IsCharging = isCharging,
                PrivateLabel = privateLabel,
            });
        }

        public void Dispose()
        {
            manager = null;
        }
    }
}
