using System;
using System.Collections.Generic;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider;

namespace CyveZo.XPlatform.RemoteCommunication.Domain
{
    /// <summary>
    /// One message of the remote channel. A request names a command (Scan, Connect, Disconnect,
    /// Read, Write, Subscribe) and what it acts on; its response carries the same Id and Command,
    /// whether it succeeded, and the result. A value a device notifies comes as command Notify
    /// with Id 0. Data is Base64.
    /// </summary>
    public class RemoteMessage
    {
        public int Id { get; set; }

        public string Command { get; set; }

        public Guid DeviceId { get; set; }

        public string Service { get; set; }

        public string Characteristic { get; set; }

        public string Data { get; set; }

        public bool WithResponse { get; set; }

        public bool Success { get; set; }

        public string Error { get; set; }

        public List<HearingInstrumentIdentity> Devices { get; set; }
    }
}
