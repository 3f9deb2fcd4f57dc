/*
 * Reads one category byte for a hearing program and maps known values to display names.
 * ReadProgramCategory refreshes the value from the device before returning the byte widened to
 * int.
 */
using System;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNProgramCategory : PlatformProperty
    {
        public byte GetProgramCategory()
        {
            if (Data != null && Data.Length > 0)
            {
                return Data[0];
            }
            // With no data the category is 0, which ToString shows as 0 - Unknown because 0 has no
            // named case.
            return 0;
        }

        public async Task<int> ReadProgramCategory()
        {
            // Read must finish first so that GetProgramCategory sees fresh data rather than the
            // bytes cached before.
            await Read();
            return GetProgramCategory();
        }

        public override string ToString()
        {
            string text = "";
            switch (GetProgramCategory())
            {
                case 1: text = "No Device"; break;
                case 101: text = "UnknownDeviceMixIn"; break;
                case 111: text = "Auracast"; break;
                case 120: text = "GNLEAudioTVStreamer"; break;
                case 121: text = "GNLEAudioSpouseMic"; break;
                case 190: text = "ProximityBTB"; break;
                case 191: text = "SASSlotA"; break;
                case 192: text = "SASSlotB"; break;
                case 193: text = "SASSlotC"; break;
                case 200: text = "Telecoil"; break;
                case 201: text = "SAS/BTB Streaming"; break;
                case 255: text = "DAI/TSG"; break;
                default: text = "Unknown"; break;
            }
            // For example, a byte of 200 gives 200 - Telecoil.
            return GetProgramCategory().ToString() + " - " + text;
        }
    }
}
