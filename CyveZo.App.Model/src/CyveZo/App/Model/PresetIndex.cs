/*
 * Presets numbered 0 to 6. PhoneNA, PhoneRA and PhoneNB are aliases of AutoPhone, Streamer and
 * IPhoneBTB.
 */
namespace Model
{
    public enum PresetIndex
    {
        P1,
        P2,
        P3,
        P4,
        AutoPhone,
        Streamer,
        IPhoneBTB,
        PhoneNA = AutoPhone,
        PhoneRA = Streamer,
        PhoneNB = IPhoneBTB
    }
}
