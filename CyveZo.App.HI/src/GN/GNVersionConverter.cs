/*
 * Maps an integer interface version to a GATT description platform and an HI interface type.
 * Versions 2 to 5 map to the Dooku generations, and every other value maps to Palpatine6 in both
 * mappings. The OTC mapping ignores the version.
 */
using CyveZo.App.HI.GATT;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.App.HI.GN
{
    public class GnVersionConverter
    {
        private const int Dooku1Version = 2;
        private const int Dooku2Version = 3;
        private const int Dooku3Version = 4;
        private const int Dooku3_1Version = 5;

        private readonly int _version;

        public GnVersionConverter(int version)
        {
            _version = version;
        }

        /// <summary>
        /// For example, version 5 gives Dooku3_1, whose description GATTDescriptionManager loads
        /// from Dooku3ServiceDescription.xml, while version 0 or 6 gives Palpatine6.
        /// </summary>
        public GATTDescriptionPlatform ToGattDescriptionGNPlatform()
        {
            switch (_version)
            {
                case Dooku1Version:
                    return GATTDescriptionPlatform.Dooku1;
                case Dooku2Version:
                    return GATTDescriptionPlatform.Dooku2;
                case Dooku3Version:
                    return GATTDescriptionPlatform.Dooku3;
                case Dooku3_1Version:
                    return GATTDescriptionPlatform.Dooku3_1;
                default:
                    return GATTDescriptionPlatform.Palpatine6;
            }
        }

        /// <summary>
        /// Always Mystique1, whatever version the converter was built with.
        /// </summary>
        public GATTDescriptionPlatform ToGattDescriptionOTCPlatform()
        {
            //Since OTC isn't version-ed this is the way to go for now
            return GATTDescriptionPlatform.Mystique1;
        }

        /// <summary>
        /// Uses the same version table as ToGattDescriptionGNPlatform, so both results stay aligned
        /// for each version.
        /// </summary>
        public HIInterfaceType ToHiInterfaceType()
        {
            switch (_version)
            {
                case Dooku1Version:
                    return HIInterfaceType.Dooku1;
                case Dooku2Version:
                    return HIInterfaceType.Dooku2;
                case Dooku3Version:
                    return HIInterfaceType.Dooku3;
                case Dooku3_1Version:
                    return HIInterfaceType.Dooku3_1;
                default:
                    return HIInterfaceType.Palpatine6;
            }
        }
    }
}
