/*
 * Wraps the raw advertisement flags integer, turning -1 into no flags (0), and reports bit 1
 * (value 2) as bondable.
 */
namespace BLE
{
    public class BLEAdvertisementFlags
    {
        private int _advertisementFlags;
        public bool IsConnectable { get; set; } = true;

        public BLEAdvertisementFlags()
        {

        }

        public BLEAdvertisementFlags(int advertisementFlags)
        {
            if (advertisementFlags == -1)
            {
                return;
            }

            _advertisementFlags = advertisementFlags;
        }

        public int Flags
        {
            get => _advertisementFlags;
            set => _advertisementFlags = value == -1 ? 0 : value;
        }

        /// <summary>
        /// For example, Flags = 6 gives 6 &amp; 2 = 2, so the device is bondable.
        /// </summary>
        public bool IsBondable => (_advertisementFlags & 2) == 2;
    }
}
