/*
 * Holds a persistent cache of RFT update items, plus a dictionary of rollback records keyed by
 * hearing instrument id that lives in a separate JSON file. The constructor loads items through
 * the virtual Load first. It reads the rollback file only if that step left the dictionary null,
 * which lets a subclass pre-fill it. ActiveItems yields at most one item. Save writes the items
 * through the base class and then the rollback dictionary.
 */
using System.Linq;
using Gandalf.Classes;

using System;
using System.Collections.Generic;
using Cloud;
using Newtonsoft.Json;

namespace Gandalf.ROS.Common
{
    public class RftCache : AbstractItemCache<HIUpdateItemViewModel>
    {
		private const string LocalDataFileName = "RftItemCache.json";
		private const string RollbackDataFileName = "RftRollbackData.json";

		public RftCache() : this(LocalDataFileName)
        {
        }

        protected RftCache(string filename) : base(filename)
        {
			// Load is virtual, so a subclass override runs here before the subclass's own
			// constructor body.
			Items = Load();

			// A subclass may already have created RollBackInfo through the indexer during Load;
			// only when it has not is the file read.
			if (RollBackInfo == null)
			{
				RollBackInfo = LoadRollBackInfo(RollbackDataFileName);
			}
        }

        public HIUpdateItemViewModel GetByRftId(string rftId)
        {
            // Single throws when no item or more than one item has this RFT id, so callers must
            // pass an id known to be cached exactly once.
            return Items.Single(x => x.RFXInfo.RFTID == rftId);
        }

        #region Overrides

        /// <summary>
        /// The base cache treats two items as the same entry when their RFT ids are equal.
        /// </summary>
        protected override bool AreSameIdentity(HIUpdateItemViewModel a, HIUpdateItemViewModel b)
        {
            return a.RFXInfo.RFTID == b.RFXInfo.RFTID;
        }

	    /// <summary>
	    /// The getter returns null for an unknown id or a missing dictionary. The setter creates
	    /// the dictionary on first use and replaces any record already stored under the same id.
	    /// </summary>
	    public RftRollBackInfo this[string hiId]
	    {
			get
			{
			    RftRollBackInfo result;

				if (RollBackInfo != null
					&& RollBackInfo.TryGetValue(hiId, out result))
			    {
				    return result;
			    }

				return null;
			}
		    set
		    {
				if (RollBackInfo == null)
				{
					RollBackInfo = new Dictionary<string, RftRollBackInfo>();
				}

				RollBackInfo[hiId] = value;
		    }
	    }

	    /// <summary>
	    /// Lazily yields the stored records, or nothing when no dictionary exists; each enumeration
	    /// reads the current dictionary.
	    /// </summary>
	    public IEnumerable<RftRollBackInfo> RollbackInfos
	    {
		    get
		    {
				if (RollBackInfo == null)
				{
					yield break;
				}

			    foreach (var rbInfo in RollBackInfo.Values)
			    {
				    yield return rbInfo;
			    }
		    }
	    }

		/// <summary>
		/// Demo mode gives the first item. Otherwise, it gives the newest item whose left and right
		/// instrument ids both match the current registration, or no item at all.
		/// </summary>
		public IEnumerable<HIUpdateItemViewModel> ActiveItems
        {
            get
            {
                if (DemoModeHelper.IsInDemoMode)
                {
                    return Items.Take(1);
                }

	            // The "!" applies to the nullable flag before "??". So true lets filtering
	            // continue, false returns empty, and null becomes false and also continues.
	            if (!ROSCacheHelper.CloudManager.Consent.CloudAvailability.IsRosAvailable ?? false)
	            {
		            return Enumerable.Empty<HIUpdateItemViewModel>();
	            }

                return Items.Where(x =>
                                       {
														// Both ears must match. When the item and the
														// registration both lack an instrument on one side,
														// the two nulls compare equal.
														return x.RFXInfo?.HiLeft?.HIIDAsString == ROSCacheHelper.CloudManager.CurrentRegistrationInfo.HILeftInfo?.HIIDAsString
														   && x.RFXInfo?.HiRight?.HIIDAsString == ROSCacheHelper.CloudManager.CurrentRegistrationInfo.HIRightInfo?.HIIDAsString;
													}).OrderByDescending(x => x.ReceivedDate).Take(1);
										
                                   
            }
        }

		/// <summary>
		/// Can be null, for example after Save serialized a null dictionary as "null" and that text
		/// was read back; the members above guard for this.
		/// </summary>
		private Dictionary<string, RftRollBackInfo> RollBackInfo { get; set; }

        public override void Save()
        {
            base.Save();

			// The rollback file is rewritten on every Save, after the items.
			FileSystemAdapter.WriteText(RollbackDataFileName, JsonConvert.SerializeObject(RollBackInfo));
        }

	    /// <summary>
	    /// A missing or empty file yields an empty dictionary rather than null.
	    /// </summary>
	    private Dictionary<string, RftRollBackInfo> LoadRollBackInfo(string filename)
	    {
		    string result = FileSystemAdapter.ReadText(filename);

		    if (!String.IsNullOrEmpty(result))
		    {
				return JsonConvert.DeserializeObject<Dictionary<string, RftRollBackInfo>>(result);
		    }

		    return new Dictionary<string, RftRollBackInfo>();
	    }

	    public bool HasRftForRsr(RsrViewModel rsr)
	    {
			// The RSR id match ignores case, and items without RFXInfo are skipped.
			return Items.Any(x => x.RFXInfo != null && string.Equals(x.RFXInfo.RSRId, rsr.RsrData.Id, StringComparison.OrdinalIgnoreCase));
		}

	    /// <summary>
	    /// Yields the instrument id alongside each record, unlike RollbackInfos, which yields only
	    /// the records.
	    /// </summary>
	    public IEnumerable<KeyValuePair<string, RftRollBackInfo>> GetRollBackInfos()
	    {
		    foreach (var kvp in RollBackInfo)
		    {
			    yield return kvp;
		    }
	    }

		#endregion Overrides
	}
}
