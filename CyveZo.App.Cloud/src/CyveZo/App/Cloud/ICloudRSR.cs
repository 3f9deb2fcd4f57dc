/*
 * Sends a remote service request with a questionnaire for one ear side, reads one request's
 * details, and lists request statuses.
 */
using CyveZo.XPlatform.CloudCommonData.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public interface ICloudRSR
    {
        Task<RSRResponseInfo> SendRSRAsync(
            RSRQuestionnaireInfo questionnaire,
            Earside side,
            string title,
            string message);

        /// <summary>
        /// includeRsrPackage defaults to false, matching the agent method of the same purpose.
        /// </summary>
        Task<RSRDetailsInfo> GetRSRDetailsAsync(string rsrId, string hiid, string btAddress, bool includeRsrPackage = false);

        Task<List<RSRResponseInfo>> GetRSRStatusListAsync();
    }
}
