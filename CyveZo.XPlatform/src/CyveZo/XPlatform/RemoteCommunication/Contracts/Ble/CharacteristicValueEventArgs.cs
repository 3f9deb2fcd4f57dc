using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    /// <summary>
    /// A value a device notified for one of its characteristics.
    /// </summary>
    public class CharacteristicValueEventArgs : EventArgs
    {
        public CharacteristicValueEventArgs(Uuid service, Uuid characteristic, byte[] value)
        {
            Service = service;
            Characteristic = characteristic;
            Value = value;
        }

        public Uuid Service { get; }

        public Uuid Characteristic { get; }

        public byte[] Value { get; }
    }
}
