/*
 * Holds data for remote fine-tuning and firmware work. RFXDataInfo adds a package list and lookup
 * helpers to RSRDetailsInfo. RFXInfo describes one remote job with its type, status, received date
 * and left and right instrument details.
 */
using System;
using System.Linq;

using Cloud.Extensions;

using CyveZo.XPlatform.CloudCommonData.Models;

using Newtonsoft.Json;

namespace Cloud
{
	public class RFXDataInfo : RSRDetailsInfo
	{
		public RFXPackageInfo GetLatestPackageForHi(byte[] hiId)
		{
			// Returns the first package, in list order, whose HI id matches (the CompareTo
			// extension returns 0) and whose type is RFTUpdate. Which package counts as latest
			// therefore depends on the order in which Packages was filled. Returns null when there
			// is no match.
			return Packages.FirstOrDefault(x => x.HearingInstrumentID.CompareTo(hiId) == 0 && x.DataType == RfxPackageInfoType.RFTUpdate);
		}

		public RFXPackageInfo GetLatestRollBackPackageForHi(byte[] hiId)
		{
			return Packages.FirstOrDefault(x => x.HearingInstrumentID.CompareTo(hiId) == 0 && x.DataType == RfxPackageInfoType.RFTRestore);
		}

		public RFXPackageInfo GetLatestDispenserPackageForHi(byte[] hiId)
		{
			return Packages.FirstOrDefault(x => x.HearingInstrumentID.CompareTo(hiId) == 0 && x.DataType == RfxPackageInfoType.RFTDispenser);
		}

		public System.Collections.Generic.List<RFXPackageInfo> Packages { get; private set; } = new System.Collections.Generic.List<RFXPackageInfo>();
	}

	public class RFXInfo
	{
		/// <summary>
		/// Lets Json.NET build instances. The public constructor requires a type.
		/// </summary>
		[JsonConstructor]
		private RFXInfo() { }

		public RFXInfo(RFXType type)
		{
			Type = type;
		}

		public string Description { get; set; }

		public UInt32 LastFittedID { get; set; }

		public string RFTID { get; set; }

		public RFTStatus RFTStatus { get => rftStatus; set => rftStatus = value; }

		public RFUStatus RFUStatus { get => rfuStatus; set => rfuStatus = value; }

		public HearingInstrumentInfo HiRight { get; set; }

		public HearingInstrumentInfo HiLeft { get; set; }

		public RemoteFineTuningDataModel RemoteFineTuningData { get; set; }

		public DateTimeOffset ReceivedDate { get; set; }

		public RFXType Type { get; set; }

		public string RSRId { get; set; }

		public bool IsNew { get; set; }

		private RFTStatus rftStatus;
		private RFUStatus rfuStatus;
	}
}
