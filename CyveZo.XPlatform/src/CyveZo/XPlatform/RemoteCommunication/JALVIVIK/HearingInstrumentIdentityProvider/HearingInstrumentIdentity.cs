using System;

namespace CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider
{
    /// <summary>
    /// What the fitting software is told of a hearing instrument found for it.
    /// </summary>
    public class HearingInstrumentIdentity
    {
        public Guid DeviceId { get; set; }

        public string Name { get; set; }

        public bool IsCharging { get; set; }

        public int PrivateLabel { get; set; }
    }
}
