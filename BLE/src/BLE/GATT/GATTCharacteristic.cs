using System.Xml.Serialization;

namespace BLE.GATT
{
	/// <summary>
	/// One characteristic entry read from a device description XML by XmlSerializer; each element
	/// name maps to the member below it.
	/// </summary>
	public class GATTCharacteristic
	{
		/// <summary>
		/// Backing field for AssemblyName; null means fall back to RefName.
		/// </summary>
		private string assemblyName;

		/// <summary>
		/// Not mapped to an XML element, so the serializer fills it as a child element named after
		/// the property if present; the owning service is normally set after loading.
		/// </summary>
		public GATTServiceDescription Service { get; set; }


		/// <summary>
		///     Gets or sets the readable name.
		/// </summary>
		/// <value>The readable name.</value>
		[XmlElement(ElementName = "name")]
		public string Name { get; set; }

		/// <summary>
		///     Gets or sets the UUID.
		/// </summary>
		/// <value>The UUID.</value>
		[XmlElement(ElementName = "uuid")]
		public string UUID { get; set; }

		/// <summary>
		///     Gets or sets the handle.
		/// </summary>
		/// <value>The handle.</value>
		[XmlElement(ElementName = "handle")]
		public int Handle { get; set; }

		/// <summary>
		///     Gets or sets the ref name.
		/// </summary>
		/// <value>The ref name.</value>
		[XmlElement(ElementName = "ref-name")]
		public string RefName;

		/// <summary>
		///     Gets or sets a value indicating whether this <see cref="GATTCharacteristic" /> is readable.
		/// </summary>
		/// <value><c>true</c> if readable; otherwise, <c>false</c>.</value>
		[XmlElement(ElementName = "read")]
		public bool Readable { get; set; }

		/// <summary>
		///     Gets or sets a value indicating whether this <see cref="GATTCharacteristic" /> is writable.
		/// </summary>
		/// <value><c>true</c> if writable; otherwise, <c>false</c>.</value>
		[XmlElement(ElementName = "write")]
		public bool Writable { get; set; }

		/// <summary>
		///     Gets or sets a value indicating whether this <see cref="GATTCharacteristic" /> is notifying.
		/// </summary>
		/// <value><c>true</c> if notifying; otherwise, <c>false</c>.</value>
		[XmlElement(ElementName = "notify")]
		public bool Notifying { get; set; }

		/// <summary>
		///     Gets or sets a value indicating whether this <see cref="GATTCharacteristic" /> is private.
		/// </summary>
		/// <value><c>true</c> if private; otherwise, <c>false</c>.</value>
		[XmlElement(ElementName = "private")]
		public bool Private { get; set; }

		/// <summary>
		///     Gets or sets the data type.
		/// </summary>
		/// <value>The data type.</value>
		[XmlElement(ElementName = "type")]
		public string DataType { get; set; }

		/// <summary>
		///     Gets or sets the p6 impl.
		/// </summary>
		/// <value>The p6 impl.</value>
		[XmlElement(ElementName = "p6-impl")]
		public string P6Impl;

		/// <summary>
		///     Gets or sets the p5 impl.
		/// </summary>
		/// <value>The p5 impl.</value>
		[XmlElement(ElementName = "p5-impl")]
		public string P5Impl;

		/// <summary>
		///     Gets or sets the p4 impl.
		/// </summary>
		/// <value>The p4 impl.</value>
		[XmlElement(ElementName = "p4-impl")]
		public string P4Impl;

		/// <summary>
		/// Marks characteristics that may only be used over a trusted bond.
		/// </summary>
		[XmlElement(ElementName = "trusted")]
		public bool TrustedBondRequired { get; set; }
		
		[XmlElement(ElementName = "auto")]
		public bool AutoUpdated { get; set; }
		
		/// <summary>
		/// Size of the value as given in the description; zero when the element is absent.
		/// </summary>
		[XmlElement(ElementName = "size")]
		public int Size { get; set; }
		
		[XmlElement(ElementName = "safe-write")]
		public bool SafeWrite { get; set; }

		/// <summary>
		/// Returns RefName until a value is set; setting null restores the fallback to RefName.
		/// </summary>
		public string AssemblyName {
			get {
				if(assemblyName == null) return RefName;
				return assemblyName;
			}
			set {
				assemblyName = value;
			}
		}

	}
}
