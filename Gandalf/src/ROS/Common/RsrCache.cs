/*
 * Holds a persistent cache of RSR view models. The constructor loads items through the virtual
 * Load, so a subclass can seed them. ActiveItems returns every item in demo mode and nothing when
 * no registration exists. Otherwise it returns the items whose comparable instrument id matches
 * either registered ear.
 */
using System.Linq;
using Gandalf.Classes;
using System;
using System.Collections.Generic;
using Gandalf.NavigationFlow;

namespace Gandalf.ROS.Common
{
    public class RsrCache : AbstractItemCache<RsrViewModel>
    {
        private const string LocalDataFileName = "RsrItemCache.json";
        /// <summary>
        /// Exposed to subclasses for the icon of their demo entries.
        /// </summary>
        protected const string IconNameRead = "ros_readmail_s";
        /// <summary>
        /// DemoRftCache uses this as the RSRId of its seeded RFT.
        /// </summary>
        public const string DemoLinkedRsrId = "3fc55f44-f617-480c-bf9e-fcc8c42a0fed";

        public RsrCache() : this(LocalDataFileName)
        {
        }

        protected RsrCache(string filename) : base(filename)
        {
            Items = Load();                        
        }

        public RsrViewModel GetByRsrId(string rsrId)
        {
            // Returns null when nothing matches and skips items without RsrData. The comparison is
            // case-sensitive, unlike FindLinkedRsr.
            return Items.FirstOrDefault(x => x.RsrData != null && x.RsrData.Id == rsrId);
        }

        public IEnumerable<RsrViewModel> ActiveItems
        {
            get
            {
                if (DemoModeHelper.IsInDemoMode)
                {
                    return Items;
                }

                if (ROSCacheHelper.CloudManager.CurrentRegistrationInfo == null)
                {
                    return Enumerable.Empty<RsrViewModel>();
                }

                return Items.Where(x =>
                                   {
                    // Matching either ear is enough here, whereas RftCache.ActiveItems requires
                    // both ears to match.
                    return x.RsrData?.ComparableHiId() == ROSCacheHelper.CloudManager.CurrentRegistrationInfo.HILeftInfo?.HIIDAsString
                        || x.RsrData?.ComparableHiId() == ROSCacheHelper.CloudManager.CurrentRegistrationInfo.HIRightInfo?.HIIDAsString;
                });
            }
        }

        #region Overrides

        protected override bool AreSameIdentity(RsrViewModel a, RsrViewModel b)
        {
            // The base cache treats two RSRs as the same entry when their RsrData ids are equal.
            return a.RsrData.Id == b.RsrData.Id;
        }

	    public RsrViewModel FindLinkedRsr(string rsrId)
	    {
		    // Compares ids ignoring case and returns null when no RSR matches.
		    return Items.FirstOrDefault(x => string.Equals(x.RsrData.Id, rsrId, StringComparison.OrdinalIgnoreCase));
	    }

        #endregion Overrides
    }
}
