/*
 * Program input modes with an explicit value from 0 to 38 for each member and no duplicates.
 * Reordering the members therefore keeps their values, and a new mode needs its own explicit
 * number.
 */
namespace Model
{
    public enum ProgramInputMode
    {
        NoInputMode = 0,

        Bass3Focus = 1,

        TelecoilUnequalized = 2,

        Mic2 = 3,
        Mic2Unequalized = 4,

        DAIUnequalized = 5,

        DAIMic1 = 6,

        ExternalStreamingMic1 = 7,

        Omni = 8,

        TelecoilMic1 = 9,

        AdaptiveDirectionality = 10,
        AdaptiveDirectionalitySoftSwitching = 11,

        Bass2Monitor = 12,
        Bass2FocusHyperCardioid = 13,

        Bass4Monitor = 14,
        Bass4Focus = 15,

        SpatialHearingLite = 16,

        Bass45Monitor = 17,
        Bass45Focus = 18,

        DAITelecoilMic1 = 19,

        PinnaRestoration = 20,

        Bass5Focus = 21,
        Bass5Monitor = 22,
        Bass5MieFocus = 23,
        Bass5MieMonitor = 24,
        Bass5MieMonauralFocus = 25,
        Bass5MieMonauralMonitor = 26,

        MiePinnaRestoration = 27,

        BilateralBeamformer = 28,
        MieSpatialHearingLite = 29,

        Mic1Unequalized = 30,

        Mic3 = 31,
        Mic3Unequalized = 32,

        Bass6Focus = 33,
        Bass6Monitor = 34,
        Bass6MieFocus = 35,
        Bass6MieMonitor = 36,
        Bass6BilateralBeamformer = 37,

        /// <summary>
        /// 38 is the highest value in use, and NoInputMode (0) is the default.
        /// </summary>
        Bass7BilateralBeamformer = 38,
    }
}
