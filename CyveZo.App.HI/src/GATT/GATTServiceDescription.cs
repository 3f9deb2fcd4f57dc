/*
 * Maps one service of the description XML. It finds its characteristics by ref name, UUID or
 * handle using linear scans that return the first match or null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.App.HI.GATT
{
    public class GATTServiceDescription
    {
        // Do not remove the property level attributes (ElementName)
        // See this guide: https://docs.microsoft.com/en-us/dotnet/standard/serialization/controlling-xml-serialization-using-attributes

        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "uuid")]
        public string UUID { get; set; }

        [XmlElement(ElementName = "description")]
        public GattHTMLDescription Description { get; set; }

        // Characterstics
        [XmlElement(ElementName = "characteristic")]
        public List<GATTCharacteristic> Characteristics { get; set; }

        public GATTCharacteristic LookupCharacteristicsByRefName(string refName)
        {
            foreach (var characteristic in Characteristics)
            {
                // Equals is called on refName, so a null argument throws, while a characteristic
                // with a null RefName never matches.
                if (refName.Equals(characteristic.RefName))
                {
                    return characteristic;
                }
            }

            return null;
        }

        public GATTCharacteristic LookupCharacteristicsByUUID(Guid uuid)
        {
            foreach (var characteristic in Characteristics)
            {
                // Each characteristic's UUID string is parsed on every comparison, so a malformed
                // entry before the match throws instead of being skipped.
                if (uuid.Equals(new Guid(characteristic.UUID)))
                {
                    return characteristic;
                }
            }

            return null;
        }

        public GATTCharacteristic LookupCharacteristicsByHandle(int handle)
        {
            foreach (var characteristic in Characteristics)
            {
                // Handles are compared as ints; with duplicate handles, the earliest
                // characteristic in the list is returned.
                if (handle == characteristic.Handle)
                {
                    return characteristic;
                }
            }

            return null;
        }
    }
}
