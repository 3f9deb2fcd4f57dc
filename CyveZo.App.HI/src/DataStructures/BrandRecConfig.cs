/*
 * Splits one byte into fields: bit 0 is the left-side flag, bits 1–3 the brand, and the top four
 * bits the receiver config; e.g. 0x25 gives left side, brand value 2 and config 2.
 */
using Common.DataStructures;
using CyveZo.XPlatform.BleIdentifier;

namespace BLE.HI.DataStructures
{
    public class BrandRecConfig
    {
        public byte Data { get; private set; }
     
        public BrandRecConfig(byte data)
        {
            Data = data;
        }

        public bool IsLeftSide => (Data & 1) != 0;

        public Brand Brand => (Brand)((Data >> 1) & 7);

        public byte DeviceReceiverConfig => (byte)(Data >> 4);
    }
}
