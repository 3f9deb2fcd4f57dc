/*
 * Reads the inherited Data bytes as hex text and as three pattern tests.
 */
namespace BLE.HI
{
    public class DevInfoPnPID : ByteArrayProperty
    {
        public string GetPnPID()
        {
            return GetByteArray();
        }
        /// <summary>
        /// Each test compares the first three bytes against one fixed pattern. Null Data or fewer
        /// than three bytes always gives false, and any bytes after the third are ignored.
        /// </summary>
        public bool IsGN
        {
            get
            {
                return Data != null && Data.Length >= 3 && Data[0] == 0x01 && Data[1] == 0x89 && Data[2] == 0x00;
            }
        }

        public bool IsCBAS
        {
            get
            {
                return Data != null && Data.Length >= 3 && Data[0] == 0x01 && Data[1] == 0xBB && Data[2] == 0x01;
            }
        }

        public bool IsCochlear
        {
            get
            {
                return Data != null && Data.Length >= 3 && Data[0] == 0x01 && Data[1] == 0x97 && Data[2] == 0x04;
            }
        }
    }
}
