/*
 * XML data model for a GATT server description: a server element holds a name and service
 * elements, and each service holds characteristic elements, all mapped through XmlSerializer
 * attributes. The server's lookup methods walk the services in document order and delegate to each
 * service's own lookup, returning the first characteristic found or null. GattHTMLDescription
 * keeps a description element's inner markup as one raw string instead of parsing it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BLE;

namespace BLE.GATT
{
    /// <summary>
    /// The namespace is empty, so the root must be an unqualified server element.
    /// </summary>
    [XmlRoot(ElementName = "server", Namespace = "")]
    public class GATTServerDescription
    {
        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// XmlElement on a list means each service element sits directly under server, with no
        /// wrapping element.
        /// </summary>
        [XmlElement(ElementName = "service")]
        public List<GATTServiceDescription> Services { get; set; }

        public GATTServiceDescription LookupServiceByName(string name)
        {
            // Linear scan with ordinal string equality; the first service with this name wins, and
            // null means none matched.
            foreach (var s in Services)
                if (s.Name == name)
                    return s;
            return null;
        }

        /// <summary>
        /// Services are searched in order, so if two services define the same reference name, the
        /// one listed first in the XML is returned.
        /// </summary>
        public GATTCharacteristic LookupCharacteristicsByRefName(string refName)
        {
            foreach (var s in Services)
            {
                var c = s.LookupCharacteristicsByRefName(refName);
                if (c != null)
                    return c;
            }
            return null;
        }

        public GATTCharacteristic LookupCharacteristicsByUUID(Guid uuid)
        {
            foreach (var s in Services)
            {
                var c = s.LookupCharacteristicsByUUID(uuid);
                if (c != null)
                    return c;
            }
            return null;
        }

        public GATTCharacteristic LookupCharacteristicsByHandle(int handle)
        {
            foreach (var s in Services)
            {
                var c = s.LookupCharacteristicsByHandle(handle);
                if (c != null)
                    return c;
            }
            return null;
        }
    }

    public class GattHTMLDescription : IXmlSerializable
    {
        public string HTML { get; set; }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // ReadInnerXml returns the element's content, child tags included, as text and moves
            // the reader past the element, so the markup survives as a string.
            HTML = reader.ReadInnerXml();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
    }

    public class GATTServiceDescription
    {
        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "uuid")]
        public string UUID { get; set; }

        [XmlElement(ElementName = "description")]
        public GattHTMLDescription Description { get; set; }

        [XmlElement(ElementName = "characteristic")]
        public List<GATTCharacteristic> Characteristics { get; set; }

        /// <summary>
        /// Finds a characteristic identified by its reference name (defined in the service description file).
        /// </summary>
        /// <param name="refName"></param>
        /// <returns></returns>
        public GATTCharacteristic LookupCharacteristicsByRefName(string refName)
        {
            // Returns the first match in document order, or null when no characteristic has this
            // reference name.
            foreach (var c in Characteristics)
            {
                if (refName.Equals(c.RefName))
                    return c;
            }
            return null;
        }

        /// <summary>
        /// Finds a characteristic identified by its UUID.
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public GATTCharacteristic LookupCharacteristicsByUUID(Guid uuid)
        {
            foreach (var c in Characteristics)
            {
                // A GUID string may be in different formats. Therefore we parse before comparing.
                if (uuid.Equals(new Guid(c.UUID)))
                    return c;
            }
            return null;
        }

        /// <summary>
        /// Finds a characteristic identified by its handle.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public GATTCharacteristic LookupCharacteristicsByHandle(int handle)
        {
            foreach (var c in Characteristics)
            {
                if (handle == c.Handle)
                    return c;
            }
            return null;
        }
    }
}
