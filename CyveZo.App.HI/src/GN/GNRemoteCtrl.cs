/*
 * Reads two flag bytes, the first for RFT and the second for RFU, each enabled when non-zero. Data
 * that is missing or not exactly two bytes long reports both as disabled.
 */
namespace BLE.HI.GN
{
    public class GNRemoteCtrl : PlatformProperty
    {

        public bool GetRFTEnabled()
        {
            if (Data != null && Data.Length == 2 && Data[0] != 0)
            {
                return true;
            }
            return false;
        }

        public bool GetRFUEnabled()
        {
            if (Data != null && Data.Length == 2 && Data[1] != 0)
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return string.Format("RFT Enabled: {0}, RFU Enabled: {1}", GetRFTEnabled(), GetRFUEnabled());
        }

    }
}
