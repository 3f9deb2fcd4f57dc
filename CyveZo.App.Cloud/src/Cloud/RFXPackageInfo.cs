/*
 * Plain data for one package: payload, target instrument id, authentication bytes, creation time
 * and type.
 */
using System;

namespace Cloud
{
	public class RFXPackageInfo
	{
		public byte[] PayloadData { get; set; }

		public byte[] HearingInstrumentID { get; set; }

		public byte[] AuthenticationData { get; set; }

		public DateTimeOffset CreationTime { get; set; }

		public RfxPackageInfoType DataType { get; set; }
	}
}
