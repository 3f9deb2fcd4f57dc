/*
 * Converts the hearing-instrument interface type to the matching product-information platform,
 * folding variant interface types onto their base platform.
 */
using BLE.HI;

namespace Model
{
    public static class HIInterfaceTypeExtensions
    {
        public static ProductInformationPlatform ToProductInformationPlatform(this HIInterfaceType type)
        {
            switch (type)
            {
                case HIInterfaceType.NotDefined:
                    return ProductInformationPlatform.None;

                case HIInterfaceType.Palpatine4:
                    return ProductInformationPlatform.Palpatine4;

                case HIInterfaceType.Palpatine5:
                    return ProductInformationPlatform.Palpatine5;

                case HIInterfaceType.Palpatine6:
                // The legacy emulation variant reports the same platform as Palpatine6.
                case HIInterfaceType.Palpatine6EmuLegacy:
                    return ProductInformationPlatform.Palpatine6;

                case HIInterfaceType.Dooku1:
                    return ProductInformationPlatform.Dooku1;

                case HIInterfaceType.Dooku2:
                    return ProductInformationPlatform.Dooku2;

                case HIInterfaceType.Dooku3:
                // Both Dooku3 interface types collapse to Dooku3.
                case HIInterfaceType.Dooku3Padmé:
                    return ProductInformationPlatform.Dooku3;


                // Any value not listed above, including ones added later, falls back to None, just
                // like NotDefined.
                default:
                    return ProductInformationPlatform.None;
            }
        }
    }
}
