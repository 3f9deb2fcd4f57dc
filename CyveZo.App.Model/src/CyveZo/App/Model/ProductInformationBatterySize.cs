/*
 * Battery sizes. BATNone is 0, which is also the default value.
 */
namespace Model
{
    public enum ProductInformationBatterySize
    {
        BATNone,
        BAT675,
        BAT312,
        BAT13,
        BAT10A,
        BAT45
    }
}
