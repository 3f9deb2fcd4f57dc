/*
 * Groups remote fine-tuning records under the RFTs list, which is null until set.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Remote fine-tuning records.
    /// </summary>
    public class RemoteFineTuningDataModelCollection
    {
        public List<RemoteFineTuningDataModel> RFTs { get; set; }
    }
}
