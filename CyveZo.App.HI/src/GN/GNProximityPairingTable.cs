/*
 * Decodes a 22-byte pairing record into a 4-byte network address, a one-byte accessory type at
 * offset 4 and a 16-byte hopping table at offset 6, each shown as colon-separated hex. No getter
 * reads byte 5. A record of any other length gives empty strings and type 0, while
 * GetProximityPairingTable dumps whatever bytes are present.
 */
using System;

namespace BLE.HI.GN
{
    public class GNProximityPairingTable : ByteArrayProperty
    {
        public string GetProximityPairingTable()
        {
            if (Data != null && Data.Length > 0)
            {
                // BitConverter.ToString writes bytes as hyphen-separated hex pairs, and the
                // hyphens are replaced with colons, so 0A-1B becomes 0A:1B.
                return System.BitConverter.ToString(Data).Replace("-", ":");
            }
            return "";
        }

        public string GetNetworkAddress()
        {
            if (Data != null && Data.Length == 22)
            {
                byte[] networkAddress = new byte[4];
                Buffer.BlockCopy(Data, 0, networkAddress, 0, 4);
                return System.BitConverter.ToString(networkAddress).Replace("-", ":");
            }
            return "";
        }

        public byte GetAccessoryType()
        {
            if (Data != null && Data.Length == 22)
            {
                byte[] accessoryType = new byte[1];
                Buffer.BlockCopy(Data, 4, accessoryType, 0, 1);
                return accessoryType[0];
            }
            // Type 0 has no named case, so a short or missing record shows as 0 - Unknown in
            // ToString.
            return 0;
        }

        public string GetHoppingTable()
        {
            if (Data != null && Data.Length == 22)
            {
                byte[] hoppingTable = new byte[16];
                // Offset 6 plus 16 bytes ends exactly at 22, the required record length.
                Buffer.BlockCopy(Data, 6, hoppingTable, 0, 16);
                return System.BitConverter.ToString(hoppingTable).Replace("-", ":");
            }
            return "";
        }

        public override string ToString()
        {
            var text = "";
            switch (GetAccessoryType())
            {
                case 1: text = "SAS"; break;
                case 2: text = "SM"; break;
                case 3: text = "SAS2"; break;
                case 4: text = "SM2"; break;
                case 5: text = "SMPRO2"; break;
                case 6: text = "SMMIC2"; break;
                case 8: text = "BTB"; break;
                case 9: text = "BTB2"; break;
                case 12: text = "RC"; break;
                case 13: text = "RC2"; break;

                default: text = "Unknown"; break;
            }     
            return string.Format("Network Address: {0}\nAccessory Type : {1} - {2}\nHopping Table  : {3}",
                GetNetworkAddress(),
                GetAccessoryType(),
                text,
                GetHoppingTable());
        }

    }
}
