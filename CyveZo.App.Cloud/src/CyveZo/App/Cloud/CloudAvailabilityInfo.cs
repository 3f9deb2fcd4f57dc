/*
 * Describes which cloud services are available, through six shared preset instances built once in
 * the static constructor. Get maps two nullable flags to one of those presets. The static
 * constructor also blocks until the persistence manager is resolved, and the two setters use it to
 * store the analytics flag and the latest consent.
 */
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using CyveZo.App.Model.Consent;
using CyveZo.App.Persistence;

namespace CyveZo.App.Cloud
{
    public class CloudAvailabilityInfo
    {
        /// <summary>
        /// Shared by every instance and assigned once, in the static constructor.
        /// </summary>
        static Persistence.IPersistenceManager _persistenceManager;
        public static readonly CloudAvailabilityInfo None;
        public static readonly CloudAvailabilityInfo RfuOnly;
        public static readonly CloudAvailabilityInfo RosOnly;
        public static readonly CloudAvailabilityInfo All;
        public static readonly CloudAvailabilityInfo Unknown;
        public static readonly CloudAvailabilityInfo Hidden;
        private static readonly CloudAvailabilityInfo[] instances;

        static CloudAvailabilityInfo()
        {
            // None leaves IsHidden null, while the other concrete presets set it to false or true.
            None = new CloudAvailabilityInfo()
            {
                IsRfuAvailable = false,
                IsRosAvailable = false,
            };
            RfuOnly = new CloudAvailabilityInfo()
            {
                IsRfuAvailable = true,
                IsRosAvailable = false,
                IsHidden = false,
            };
            RosOnly = new CloudAvailabilityInfo()
            {
                IsRfuAvailable = false,
                IsRosAvailable = true,
                IsHidden = false,
            };
            All = new CloudAvailabilityInfo()
            {
                IsRfuAvailable = true,
                IsRosAvailable = true,
                IsHidden = false,
            };
            // Get never returns Unknown: it turns null flags into false, and a lifted comparison
            // of null with false is false.
            Unknown = new CloudAvailabilityInfo()
            {
                IsRfuAvailable = null,
                IsRosAvailable = null,
                IsHidden = null,
            };
            Hidden = new CloudAvailabilityInfo()
            {
                IsRfuAvailable = false,
                IsRosAvailable = false,
                IsHidden = true
            };

            // Order matters for Get. None and Hidden both have false/false flags, and None comes
            // first, so Get(false, false) returns None.
            instances = new CloudAvailabilityInfo[] { None, RfuOnly, RosOnly, All, Unknown, Hidden };

            Task<Persistence.IPersistenceManager> task = Common.Singleton.Get<IPersistenceManager>();
            // Blocks the first use of this type until the singleton resolves. A failure there
            // surfaces as TypeInitializationException.
            task.Wait();
            _persistenceManager = task.Result;
        }

        public CloudAvailabilityInfo()
        {
        }

        /// <summary>
        /// IsHidden stays null, and the new object is not one of the presets that Get returns.
        /// </summary>
        public CloudAvailabilityInfo(bool isRfuAvailable, bool isRosAvailable)
        {
            IsRfuAvailable = isRfuAvailable;
            IsRosAvailable = isRosAvailable;
        }

        /// <summary>
        /// Null flags count as false, so Get(null, true) returns RosOnly and Get(null, null)
        /// returns None.
        /// </summary>
        public static CloudAvailabilityInfo Get(bool? isRfuAvailable, bool? isRosAvailable)
        {
            if (!isRfuAvailable.HasValue)
            {
                isRfuAvailable = false;
            }
            if (!isRosAvailable.HasValue)
            {
                isRosAvailable = false;
            }
            return instances.FirstOrDefault(x => x.IsRfuAvailable == isRfuAvailable && x.IsRosAvailable == isRosAvailable);
        }

        public bool? IsRosAvailable { get; private set; }
        public bool? IsRfuAvailable { get; private set; }
        public ConsentResult ConsentResult { get; private set; }
        public bool? IsHidden { get; private set; }

        /// <summary>
        /// A null flag counts as false. For example, RosOnly gives true, while None, Hidden and
        /// Unknown give false.
        /// </summary>
        public bool CanLogData
        {
            get
            {
                return (IsRosAvailable ?? false) || (IsRfuAvailable ?? false);
            }
        }

        /// <summary>
        /// Only writes the shared setting; no property on this instance changes.
        /// </summary>
        public void SetAnalyticsAvailability(bool isAnalyticsAvailable)
        {
            _persistenceManager.SetUserSetting("settings.cloud.isAnalyticsAvaliable", isAnalyticsAvailable);
        }

        /// <summary>
        /// Keeps the value on this instance and also stores it as an int in the shared settings.
        /// </summary>
        public void SetLastUserConsent(ConsentResult consentResult)
        {
            ConsentResult = consentResult;
            _persistenceManager.SetUserSetting("settings.cloud.latestUserConsent", (int)consentResult);
        }
    }
}
