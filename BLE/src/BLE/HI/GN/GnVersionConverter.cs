/*
 * Maps a reported version number to the platform used for GATT descriptions and to the interface
 * type. Version 2 gives Dooku1 and 3 gives Dooku2. Any other number, including 0 or a negative
 * one, gives Palpatine6 in both methods, and GATTDescriptionManager loads Palpatine6 from its
 * common description file.
 */
using BLE.GATT;

namespace BLE.HI.GN
{
    public class GnVersionConverter
    {
        private const int Dooku1Version = 2;
        private const int Dooku2Version = 3;
        private readonly int _version;

        public GnVersionConverter(int version)
        {
            _version = version;
        }

        public GATTDescriptionPlatform ToGattDescriptionPlatform()
        {
            switch (_version)
            {
                case Dooku1Version:
                    return GATTDescriptionPlatform.Dooku1;
                case Dooku2Version:
                    return GATTDescriptionPlatform.Dooku2;
                default:
                    return GATTDescriptionPlatform.Palpatine6;
            }
        }

        public HIInterfaceType ToHiInterfaceType()
        {
            switch (_version)
            {
                case Dooku1Version:
                    return HIInterfaceType.Dooku1;
                case Dooku2Version:
                    return HIInterfaceType.Dooku2;
                default:
                    return HIInterfaceType.Palpatine6;
            }
        }
    }
}
