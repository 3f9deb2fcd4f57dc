/*
 * Describes which cloud services are available using shared, preset instances. Get maps a pair of
 * flags to one of those instances. Consent and analytics choices are written to user settings
 * through a persistence manager. The static constructor blocks until the persistence manager
 * singleton has been fetched.
 */
using System.Linq;

using Common;
using Model;
using Model.Consent;
using Persistence;

namespace Cloud
{
	public class CloudAvailabilityInfo
	{
		private static IPersistenceManager _persistenceManager;

		public CloudAvailabilityInfo()
		{
		}

		public CloudAvailabilityInfo(bool isRfuAvailable, bool isRosAvailable)
		{
			IsRfuAvailable = isRfuAvailable;
			IsRosAvailable = isRosAvailable;
		}

		/// <summary>
		/// Null means unknown. CanLogData treats null as false.
		/// </summary>
		public bool? IsRosAvailable { get; private set; }

		public bool? IsRfuAvailable { get; private set; }

		public ConsentResult ConsentResult { get; private set; }

		public bool? IsHidden { get; private set; }

		public bool CanLogData => IsRosAvailable.GetValueOrDefault() || IsRfuAvailable.GetValueOrDefault();

		public static readonly CloudAvailabilityInfo None = new CloudAvailabilityInfo { IsRfuAvailable = false, IsRosAvailable = false };
		public static readonly CloudAvailabilityInfo RfuOnly = new CloudAvailabilityInfo { IsRfuAvailable = true, IsRosAvailable = false, IsHidden = false };
		public static readonly CloudAvailabilityInfo RosOnly = new CloudAvailabilityInfo { IsRfuAvailable = false, IsRosAvailable = true, IsHidden = false };
		public static readonly CloudAvailabilityInfo All = new CloudAvailabilityInfo { IsRfuAvailable = true, IsRosAvailable = true, IsHidden = false };
		public static readonly CloudAvailabilityInfo Unknown = new CloudAvailabilityInfo { IsRfuAvailable = null, IsRosAvailable = null, IsHidden = null };
		public static readonly CloudAvailabilityInfo Hidden = new CloudAvailabilityInfo { IsRfuAvailable = false, IsRosAvailable = false, IsHidden = true };

		/// <summary>
		/// Static field initializers run in text order before this body, so the six preset
		/// instances exist before instances captures them.
		/// </summary>
		static CloudAvailabilityInfo()
		{
			var persistenceManagerTask = Singleton.Get<IPersistenceManager>();
			// Blocks the thread that first touches the type until the persistence manager
			// singleton has been fetched.
			persistenceManagerTask.Wait();
			_persistenceManager = persistenceManagerTask.Result;
		}

		/// <summary>
		/// This array must stay below the six fields it lists, or it would capture nulls. Order
		/// matters to Get: None comes before Hidden, which has the same flags.
		/// </summary>
		private static readonly CloudAvailabilityInfo[] instances =
		{
			None,
			RfuOnly,
			RosOnly,
			All,
			Unknown,
			Hidden
		};

		/// <summary>
		/// Nulls become false, so Get never returns Unknown. Every pair of bools matches one of the
		/// first four entries, so the result is never null. For example, Get(null, true) returns
		/// RosOnly, and Get(false, false) returns None rather than Hidden.
		/// </summary>
		public static CloudAvailabilityInfo Get(bool? isRfuAvailable, bool? isRosAvailable)
		{
			if (isRfuAvailable == null)
				isRfuAvailable = false;
			if (isRosAvailable == null)
				isRosAvailable = false;
			return instances.FirstOrDefault(x => x.IsRfuAvailable == isRfuAvailable && x.IsRosAvailable == isRosAvailable);
		}

		public void SetAnalyticsAvailability(bool isAnalyticsAvailable)
		{
			// Only written to user settings. No property of this object records it.
			_persistenceManager.SetUserSetting("settings.cloud.isAnalyticsAvaliable", isAnalyticsAvailable);
		}

		public void SetLastUserConsent(ConsentResult consentResult)
		{
			// Instances from Get are shared, so this value is seen by every holder of the same
			// instance.
			ConsentResult = consentResult;
			_persistenceManager.SetUserSetting("settings.cloud.latestUserConsent", (int)consentResult);
		}
	}
}
