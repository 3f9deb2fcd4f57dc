/*
 * Groups remote firmware updates under the RFUs list, which is null until set.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Remote firmware updates.
    /// </summary>
    public class RemoteFirmwareUpdateDataModelCollection
    {
        public List<RemoteFirmwareUpdateDataModel> RFUs { get; set; }
    }
}
