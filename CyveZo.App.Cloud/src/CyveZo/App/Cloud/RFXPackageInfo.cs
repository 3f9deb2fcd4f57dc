/*
 * Holds one package's payload, target instrument id, authentication data, creation time and type.
 */
using CyveZo.XPlatform.Common.Models;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using System;

namespace CyveZo.App.Cloud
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
