/*
 * Maps a BLE device state onto a hearing instrument state: discovered or advertising devices count
 * as paired, a connecting device as connecting, and every other state, including connected,
 * disconnected, gone and any unlisted value, as not used.
 */
using BLE;

namespace Model
{
    public static class BLEDeviceStateExtension
    {
        public static HearingInstrumentState HIState(this BLEDeviceState deviceState)
        {
            switch(deviceState)
            {
                case BLEDeviceState.Discovered:
                case BLEDeviceState.Advertising:
                    return HearingInstrumentState.Paired;
                case BLEDeviceState.Connecting:
                    return HearingInstrumentState.Connecting;
                case BLEDeviceState.Connected:
                case BLEDeviceState.Disconnected:
                case BLEDeviceState.Gone:
                default:
                    return HearingInstrumentState.NotUsed;
            }
        }
    }
}
