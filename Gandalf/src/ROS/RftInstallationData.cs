using System.Collections.Generic;
using Gandalf.ROS.Common;
using Cloud;
using Newtonsoft.Json;

namespace Gandalf.ROS
{
    public class RftInstallationData
    {
        #region Public properties

        public RFXInfo RFXInfo { get; set; }

        public RFXDataInfo DetailsInfo { get; set; }

        /// <summary>
        /// The JSON round trip gives the installer its own copy of the item, so a cancelled
        /// installation leaves the cached item unchanged. The rollback data is a snapshot of the
        /// cache taken at the time of this call.
        /// </summary>
        public static RftInstallationData Create(HIUpdateItemViewModel vm)
        {
            //we will clone the RFT record and update the clone - so if we cancel then no changes are made to the real RFT.
            HIUpdateItemViewModel clone = JsonConvert.DeserializeObject<HIUpdateItemViewModel>(JsonConvert.SerializeObject(vm));

            RftInstallationData rd = new RftInstallationData
            {
                RFXInfo = clone.RFXInfo,
                DetailsInfo = clone.DetailsInfo,
            };

            foreach (KeyValuePair<string, RftRollBackInfo> rb in ROSCacheHelper.RftCache.GetRollBackInfos())
            {
                rd.RollBackData.Add(rb.Key, rb.Value);
            }

            return rd;
        }

        #endregion

        //the key is the hi side - 0=left, 1=right
        public Dictionary<string, RftRollBackInfo> RollBackData { get; } = new Dictionary<string, RftRollBackInfo>();
    }
}
