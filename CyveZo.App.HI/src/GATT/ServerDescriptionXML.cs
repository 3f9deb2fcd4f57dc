using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.App.HI.GATT
{
    /// <summary>
    /// ref: SvcDscDT_BTLE_App.xsd
    /// </summary>
    [XmlRootAttribute(ElementName = "server", Namespace = "")]
    public class GATTServerDescription
    {
        /// <summary>
        /// The element names must match the XML resource files, and renaming them changes what
        /// deserializes.
        /// </summary>
        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        // Services
        [XmlElement(ElementName = "service")]
        public List<GATTServiceDescription> Services { get; set; }

        // Find a service from its name
        public GATTServiceDescription LookupServiceByName(string name)
        {
            // Returns the first service with the exact, case-sensitive name, or null. Services
            // must be populated.
            foreach (var service in Services)
            {
                if (service.Name == name)
                {
                    return service;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches services in document order, so the first match wins if a ref name repeats.
        /// </summary>
        public GATTCharacteristic LookupCharacteristicsByRefName(string refName)
        {
            foreach (var service in Services)
            {
                var characteristicDescription = service.LookupCharacteristicsByRefName(refName);
                if (characteristicDescription != null)
                {
                    return characteristicDescription;
                }
            }

            return null;
        }

        /// <summary>
        /// The first match across all services wins. Returns null when no service has the UUID.
        /// </summary>
        public GATTCharacteristic LookupCharacteristicsByUUID(Guid uuid)
        {
            foreach (var service in Services)
            {
                var characteristicDescription = service.LookupCharacteristicsByUUID(uuid);
                if (characteristicDescription != null)
                {
                    return characteristicDescription;
                }
            }

            return null;
        }

        /// <summary>
        /// Handles are compared as integers. A handle absent from the XML deserializes as 0.
        /// </summary>
        public GATTCharacteristic LookupCharacteristicsByHandle(int handle)
        {
            foreach (var service in Services)
            {
                var characteristicDescription = service.LookupCharacteristicsByHandle(handle);
                if (characteristicDescription != null)
                {
                    return characteristicDescription;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Captures the description element content as raw text through custom XML handling.
    /// </summary>
    public class GattHTMLDescription : IXmlSerializable
    {
        // The xml read back is somehow buggy, when read as a HTML string.
        // That is instead of ie "Notifies with bond", it will read back "Notifies with \nbond".
        // As such cannot use "xmlreader.ReadString/ReadElementContentAsString", as it will interprit it as an Escaped Char.
        // 
        // As a result the descriptions is for the nicity of mind only not-yet-loaded from the description file as a whole, 
        // but loaded from a json file (See: SOHIDirectXPlatformConfiguration.cs)
        //

        public string HTML { get; set; }

        /// <summary>
        /// Reads the element content as a string. Nothing is written back on serialization.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            HTML = reader.ReadInnerXml();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        { }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return (null);
        }
    }
}
