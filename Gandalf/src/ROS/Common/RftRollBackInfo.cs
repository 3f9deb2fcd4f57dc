/*
 * Stores one rollback option for a hearing instrument; RftCache keeps these per instrument id and
 * serializes them to JSON.
 */
using Cloud;

namespace Gandalf.ROS.Common
{
	public class RftRollBackInfo
	{
		public string HIID
		{
			get;
			set;
		}

		public RFXPackageInfo RollbackPackage
		{
			get;
			set;
		}

		public RFXPackageInfo DispenserPackage
		{
			get;
			set;
		}

		public RftRollBackAppliedPackage AppliedPackage
		{
			get;
			set;
		}

		public string RftId
		{
			get; set;
		}

		public ulong? LastFittedId
		{
			get;
			set;
		}
	}
}
