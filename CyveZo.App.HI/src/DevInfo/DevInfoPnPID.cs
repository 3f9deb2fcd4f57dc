/*
 * Exposes the PnP ID bytes as text, plus three flags that each test the first three bytes against
 * a fixed pattern.
 */
using CyveZo.App.HI.Platform;


namespace CyveZo.App.HI.DevInfo
{
    public class DevInfoPnPID : ByteArrayProperty
    {
        public string GetPnPID()
        {
            // Returns whatever GetByteArray produces from the inherited bytes.
            return GetByteArray();
        }

        public bool IsGN {
            get
            {
                // Null or shorter data gives false, and because the three patterns differ, at most
                // one flag is true.
                return (Data != null &&
                        Data.Length >= 3 &&
                        Data[0] == 0x01 &&
                        Data[1] == 0x89 &&
                        Data[2] == 0x00);
            }
        }

        public bool IsCBAS
        {
            get
            {
                return Data != null &&
                       Data.Length >= 3 &&
                       Data[0] == 0x01 &&
                       Data[1] == 0xBB &&
                       Data[2] == 0x01;
            }
        }

        public bool IsCochlear
        {
            get
            {
                return Data != null &&
                       Data.Length >= 3 &&
                       Data[0] == 0x01 &&
                       Data[1] == 0x97 &&
                       Data[2] == 0x04;
            }
        }
    }
}
