/*
 * Holds hearing instrument details in a form that can be serialized, plus a link to the live
 * instrument that is not serialized.
 */
using System;

using Model;
using Newtonsoft.Json;

namespace Cloud
{
	public sealed class HearingInstrumentInfo
	{
		public ulong LastFittedId { get; set; }

		public string OtherNetworkAddress { get; set; }

		public string NetworkAddress { get; set; }

		public string ModelName { get; set; }

		public byte[] HIID { get; set; }

		/// <summary>
		/// Gives the dashed hex form, so bytes 0x01 0xAB become "01-AB". A null HIID gives an empty
		/// string.
		/// </summary>
		public string HIIDAsString => HIID != null ? BitConverter.ToString(HIID) : "";

		public string FirmwareVersion { get; set; }

		public string DeviceName { get; set; }

		public int BrandId { get; set; }

		public ProductInformationPlatform Platform { get; set; }

		public string ProductBLEID { get; set; }

		public string SerialNumber { get; set; }

		public UInt64 BluetoothAddress { get; set; }

		public Earside EarSide { get; set; }

		public bool IsRFUEnabled { get; set; }

		public bool IsRFTEnabled { get; set; }

		/// <summary>
		/// Left out of JSON, so a copy restored from JSON has a null Instrument.
		/// </summary>
		[JsonIgnore]
		public IHearingInstrument Instrument { get; set; }
	}
}
