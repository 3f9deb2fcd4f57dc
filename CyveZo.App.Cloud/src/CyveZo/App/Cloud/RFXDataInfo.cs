/*
 * Extends RSR details with a list of packages and finds packages by instrument id and package
 * type.
 */
using CyveZo.App.Cloud.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.App.Cloud
{
	public class RFXDataInfo : RSRDetailsInfo
	{
		public List<RFXPackageInfo> Packages { get; private set; } = new List<RFXPackageInfo>();

		/// <summary>
		/// Returns the first package, in list order, whose id compares equal and whose type is
		/// RFTUpdate. The result is therefore only the latest if the list is ordered that way.
		/// </summary>
		public RFXPackageInfo GetLatestPackageForHi(byte[] hiId)
		{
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
	}
}
