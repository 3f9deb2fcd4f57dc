/*
 * Holds one remote fine-tuning or firmware update entry: its type, statuses, both instruments and
 * the dates needed to show it.
 */
using System;
using Newtonsoft.Json;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.App.Cloud
{
	public class RFXInfo
	{
		/// <summary>
		/// Lets Json.NET create instances when reading saved data. Type is then restored through
		/// its public setter.
		/// </summary>
		[JsonConstructor]
		private RFXInfo()
		{ }

		public RFXInfo(RFXType type)
		{
			Type = type;
		}

		public string Description { get; set; }
		public UInt32 LastFittedID { get; set; }
		public string RFTID { get; set; }

		private RFTStatus rftStatus;
		public RFTStatus RFTStatus
		{
			get
			{
				return rftStatus;
			}
			set
			{
				rftStatus = value;
			}
		}

		private RFUStatus rfuStatus;
		public RFUStatus RFUStatus
		{
			get
			{
				return rfuStatus;
			}
			set
			{
				rfuStatus = value;
			}
		}
		public HearingInstrumentInfo HiRight { get; set; }
		public HearingInstrumentInfo HiLeft { get; set; }
		public RemoteFineTuningDataModel RemoteFineTuningData { get; set; }
		public DateTimeOffset ReceivedDate { get; set; }
		public RFXType Type { get; set; }
		public String RSRId { get; set; }
		public Boolean IsNew { get; set; }

	}
}
