/*
 * A minimal descriptor that holds only its UUID and a reference to its owning characteristic.
 */
using System;

namespace BLE
{
    public class BLEDescriptor: IBLEDescriptor
    {
        public IBLECharacteristics Characteristic { get; internal set; }
        public Guid UUID { get; internal set; }

        public BLEDescriptor(Guid uuid)
        {
            UUID = uuid;
        }
    }
}
