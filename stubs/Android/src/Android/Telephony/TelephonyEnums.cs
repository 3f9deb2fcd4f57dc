// Stand-in for Mono.Android (not served): Android.Telephony enums: CallState, NetworkType.
namespace Android.Telephony
{
    public enum CallState
    {
        Idle = 0,
        Ringing = 1,
        Offhook = 2,
    }

    public enum NetworkType
    {
        Unknown = 0,
        Gprs = 1,
        Edge = 2,
        Umts = 3,
        Cdma = 4,
        Evdo0 = 5,
        EvdoA = 6,
        OneXrtt = 7,
        Hsdpa = 8,
        Hsupa = 9,
        Hspa = 10,
        Iden = 11,
        EvdoB = 12,
        Lte = 13,
        Ehrpd = 14,
        Hspap = 15,
        /// <summary>
        /// Android's values 16 to 19 are not declared here.
        /// </summary>
        Nr = 20,
    }
}
