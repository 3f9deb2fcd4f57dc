/*
 * Plain data containers for a settings readout: HIContent holds services, each service holds its
 * properties with raw Value bytes and a Content string, beside bond information.
 */
using System.Collections.Generic;
using BLE.HI;

namespace BLE.Content
{
	public class HIContent
	{
		/// <summary>
		/// Initialized empty, so a new instance can be filled without a null check.
		/// </summary>
		public List<ServiceContent> Services { get; set; } = new List<ServiceContent>();
		public TrustedBondInformation boundInformation { get; set; }
	}

	public class PropertyContent
	{
		public int Handle { get; set; }
		public string Name { get; set; }
		public string UUID { get; set; }
		public byte[] Value { get; set; }
		public string Content { get; set; }
	}

	public class ServiceContent
	{
		public List<PropertyContent> Properties { get; set; } = new List<PropertyContent>();
		public string Name { get; set; }
		public string UUID { get; set; }
	}
}
