using BLE.HI.BaseTypes;

namespace Model
{
    public static class GainInfoBLEExtension
    {
        /// <summary>
        /// The model view of gains read from the device.
        /// </summary>
        public static GainInfo ToModel(this GainInfoBLE gainInfoBLE)
        {
            return new GainInfo(gainInfoBLE);
        }
    }
}
