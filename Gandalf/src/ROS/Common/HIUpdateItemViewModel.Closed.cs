using System.Collections.Generic;
using Cloud;

namespace Gandalf.ROS.Common
{
    public partial class HIUpdateItemViewModel
    {
        /// <summary>
        /// Also used when the item is read back from the cache file. An item is closed once the
        /// cloud reports a final status: applied or accepted, deleted, failed or rejected.
        /// </summary>
        public HIUpdateItemViewModel()
        {
            closedRftStatusList = new List<RFTStatus>
            {
                RFTStatus.AcceptedAndAppliedByApp,
                RFTStatus.DeletedByDispenser,
                RFTStatus.Failed,
                RFTStatus.RejectedByApp,
            };
            closedRfuStatusList = new List<RFUStatus>
            {
                RFUStatus.AcceptedbyApp,
                RFUStatus.DeletedByAdmin,
                RFUStatus.Failed,
                RFUStatus.RejectedbyApp,
            };
        }
    }
}
