/*
 * Program slots with explicit numbers 0 to 31, including unused and reserved slots, followed by
 * two implicit members and many aliases that share values with the slots. Because aliases share
 * values, a switch cannot list two aliases of the same slot as separate cases.
 */
namespace Model
{
    public enum ProgramIndex
    {
        P1 = 0,
        P2 = 1,
        P3 = 2,
        P4 = 3,
        NotUsed = 4,
        AutoPhone = 5,

        StreamerA = 6,
        StreamerB = 7,
        StreamerC = 8,
        IPhone = 9,
        BTB = 10,

        NotUsedA = 11,
        NotUsedB = 12,
        NotUsedC = 13,
        NotUsedD = 14,
        AutoPhone_BTB = 15,

        ReservedPalladium16 = 16,
        ReservedPalladium17 = 17,
        ReservedPalladium18 = 18,
        ReservedPalladium19 = 19,
        ReservedPalladium20 = 20,
        ReservedPalladium21 = 21,
        ReservedPalladium22 = 22,
        ReservedPalladium23 = 23,
        ReservedPalladium24 = 24,
        ReservedPalladium25 = 25,
        ReservedPalladium26 = 26,
        ReservedPalladium27 = 27,
        ReservedPalladium28 = 28,
        ReservedPalladium29 = 29,
        ReservedPalladium30 = 30,
        ReservedPalladium31 = 31,
        /// <summary>
        /// None and P5 are numbered implicitly after ReservedPalladium31, so None is 32 and P5 is
        /// 33. The default value 0 is P1, not None.
        /// </summary>
        None,
        P5,
        AutomaticPhone = AutoPhone,
        BTBPhone = BTB,
        First = P1,
        Fourth = P4,
        HomeScreen = P1,
        Program1 = P1,
        Program2 = P2,
        Program3 = P3,
        Program4 = P4,
        /// <summary>
        /// Program9 and Wireless both equal StreamerC (8), and WirelessAuto equals BTB (10).
        /// </summary>
        Program9 = StreamerC,
        Program10 = IPhone,
        Streamer1 = StreamerA,
        Streamer2 = StreamerB,
        Wireless = StreamerC,
        WirelessAuto = BTB
    }
}
