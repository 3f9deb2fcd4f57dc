/*
 * Maps one characteristic entry of the service description XML, with element names fixed by the
 * attributes. It also holds a back-reference to its service and an assembly name that defaults to
 * RefName.
 */
using System.Xml.Serialization;

namespace CyveZo.App.HI.GATT
{
    public class GATTCharacteristic
    {
        // Do not remove the property level attributes (ElementName)
        // See this guide: https://docs.microsoft.com/en-us/dotnet/standard/serialization/controlling-xml-serialization-using-attributes

        private string _assemblyName;

        /// <summary>
        /// Not read from the XML; GATTDescriptionManager.Load fills it after deserializing.
        /// </summary>
        private GATTServiceDescription _service;

        public GATTServiceDescription Service
        {
            get => _service;
            set => _service = value;
        }

        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Parsed with new Guid by the UUID lookups, so it must be a valid GUID string.
        /// </summary>
        [XmlElement(ElementName = "uuid")]
        public string UUID { get; set; }

        /// <summary>
        /// Typical names refname1 and propertyname1 
        /// </summary>
        [XmlElement(ElementName = "ref-name")]
        public string RefName { get; set; }

        [XmlElement(ElementName = "impl-name")]
        public string ImplementingClass { get; set; }

        /// <summary>
        /// Matched by value in LookupCharacteristicsByHandle, where the first characteristic with a
        /// given handle wins.
        /// </summary>
        [XmlElement(ElementName = "handle")]
        public int Handle { get; set; }

        [XmlElement(ElementName = "read")]
        public bool Readable { get; set; }

        [XmlElement(ElementName = "write")]
        public bool Writable { get; set; }

        [XmlElement(ElementName = "notify")]
        public bool Notifying { get; set; }

        [XmlElement(ElementName = "private")]
        public bool Private { get; set; }

        [XmlElement(ElementName = "type")]
        public string DataType { get; set; }

        [XmlElement(ElementName = "trusted")]
        public bool TrustedBondRequired { get; set; }

        [XmlElement(ElementName = "auto")]
        public bool AutoUpdated { get; set; }

        [XmlElement(ElementName = "size")]
        public int Size { get; set; }

        [XmlElement(ElementName = "safe-write")]
        public bool SafeWrite { get; set; }

        public string AssemblyName
        {
            get
            {
                // Falls back to RefName while no explicit value is set, and setting null restores
                // the fallback.
                return _assemblyName ?? RefName;
            }

            set
            {
                _assemblyName = value;
            }
        }
    }
}
