using System;
using System.Linq;
using System.Text;
using CyveZo.App.BLE;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI
{
    /// <summary>
    /// Network ID stored as raw bytes, read as a big-endian number.
    /// </summary>
    public class NetworkIDProperty : ByteArrayProperty
    {
        public string GetNetworkID()
        {
            return this.GetByteArray();
        }
        
        /// <summary>
        /// An all-zero or empty ID counts as unset.
        /// </summary>
        public bool IsSet
        {
            get
            {
                if (Data != null && Data.Length > 0)
                {
                    foreach (var b in Data)
                    {
                        if (b != (byte)0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Big-endian: bytes {0x01,0x02} give 0x0102. More than 8 bytes would shift the first bytes
        /// out.
        /// </summary>
        public virtual ulong ToLong()
        {
            ulong lea = 0;

            if (Data != null)
            {
                for (int i = 0; i < Data.Length; i++)
                {
                    lea |= (ulong)Data[i] << 8 * (Data.Length - 1 - i);
                }
            }

            return lea;
        }

        public static ulong ToLong(byte[] bytes)
        {
            ulong lea = 0;

            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    lea |= (ulong)bytes[i] << 8 * (bytes.Length - 1 - i);
                }
            }

            return lea;
        }

        /// <summary>
        /// Reverses a hearing instrument's LEA 7 byte network id.
        /// </summary>
        /// <param name="networkBytes">Network bytes we want to recieve the reverse of our 7 byte network id.</param>
        /// <returns>the reversed network ID in a uint format.</returns>
        public static uint ReversedNetworkId(byte[] networkBytes)
        {
            // Reverses the four bytes of the derived ID, so a value of 0x11223344 becomes
            // 0x44332211 on little-endian hosts.
            return BitConverter.ToUInt32(BitConverter.GetBytes(FromNetworkAddress(ToLong(networkBytes))).Reverse().ToArray(),0);
        }

        /// <summary>
        /// Static fuction for converting a 7 byte network id address into a 4 byte address for the hearing instrument.
        /// </summary>
        /// <param name="lea">7 byte network id</param>
        /// <returns>uint representing the 4 byte hearing instrument network id.</returns>
        public static uint FromNetworkAddress(ulong lea)
        {
            // Zero maps to zero without applying the XOR.
            if (lea != 0)
            {
                uint lai = 0;
                // Takes 5 bits from each of the 7 low bytes, least significant byte first. 35 bits
                // are shifted through a 32-bit value, so the bits from the first bytes are lost.
                for (int i = 0; i < 7; i++)
                {
                    lai = (lai << 5) | (uint)(((lea >> (i * 8) & 0xff) - 0x30) & 0x1F);
                }

                return 0x474e5253 ^ lai; //Magic constant
            }

            return 0;
        }
    }
}
