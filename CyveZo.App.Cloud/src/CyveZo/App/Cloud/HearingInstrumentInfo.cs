/*
 * Holds one hearing instrument's identity, firmware, addresses and feature flags in a form that
 * Json.NET can serialize.
 */
using System;
using Newtonsoft.Json;
using CyveZo.App.Model;

namespace CyveZo.App.Cloud
{
	public sealed class HearingInstrumentInfo
	{
		public ulong LastFittedId { get; set; }
		public string OtherNetworkAddress { get; set; }
		public string NetworkAddress { get; set; }
		public string ModelName { get; set; }
		public byte[] HIID { get; set; }
		/// <summary>
		/// Returns an empty string when HIID is null. Otherwise formats the bytes as dashed hex, so
		/// bytes 0x0A and 0xFF give "0A-FF".
		/// </summary>
		public string HIIDAsString { get { return HIID == null ? "" : BitConverter.ToString(HIID); } }
		public string FirmwareVersion { get; set; }
		public string DeviceName { get; set; }
		public int BrandId { get; set; }
		public ProductInformationPlatform Platform { get; set; }
		public string ProductBLEID { get; set; }
		public string SerialNumber { get; set; }
		public ulong BluetoothAddress { get; set; }
		public Earside EarSide { get; set; }

		public bool IsRFUEnabled { get; set; }
		public bool IsRFTEnabled { get; set; }

		/// <summary>
		/// Excluded from JSON so serialized copies, such as queued call arguments, carry only data
		/// and not the live instrument.
		/// </summary>
		[JsonIgnore]
		public IHearingInstrument Instrument { get; set; }
	}
}
