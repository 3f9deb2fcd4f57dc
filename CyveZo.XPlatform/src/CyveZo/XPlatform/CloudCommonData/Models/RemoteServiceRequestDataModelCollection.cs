/*
 * Groups remote service requests under the RSRs list, which is null until set.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Remote service requests.
    /// </summary>
    public class RemoteServiceRequestDataModelCollection
    {
        public List<RemoteServiceRequestDataModel> RSRs { get; set; }
    }
}
