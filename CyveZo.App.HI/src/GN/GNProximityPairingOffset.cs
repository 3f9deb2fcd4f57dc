/*
 * Remembers the last pairing table offset this object wrote, because its getter never reads device
 * data. Until the first write, ToString shows N/A. The offset indexes a fixed list of five names,
 * and larger values are shown as Unknown.
 */
using Common.Logging;
using System;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNProximityPairingOffset : PlatformProperty
    {
        private bool lastKnownValueValid = false;
        /// <summary>
        /// The getter returns 0xFF before any write; lastKnownValueValid is what shows whether a
        /// value has been set.
        /// </summary>
        private byte lastKnownValue = 0xFF;
        public byte GetLastKnownProximityPairingTableOffset()
        {
            return lastKnownValue;
        }

        public override string ToString()
        {
            if (lastKnownValueValid == false)
            {
                return "N/A";
            }
            var texts = new string[] {"RC", "BTB", "SASA", "SASB", "SASC" };
            string text = "Unknown";
            byte offset = GetLastKnownProximityPairingTableOffset();
            if (offset < texts.Length)
            {
                text = texts[offset];
            }
            return offset.ToString() + " - " + text;
        }

        public async Task SetProximityPairingTableOffset(byte offset)
        {
            // The cache is updated before the write, so it holds the new offset even if the write
            // throws.
            lastKnownValueValid = true;
            lastKnownValue = offset;
            await Write(new byte[1] { offset });
        }
    }
}
