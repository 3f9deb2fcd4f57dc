/*
 * Sends a service request made of a questionnaire, an ear side, a title and a message. It also
 * fetches one request's details and lists request statuses; includeRsrPackage defaults to false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Cloud
{
    public interface ICloudRSR
    {
        Task<RSRResponseInfo> SendRSRAsync(RSRQuestionnaireInfo questionnaire, Earside side, string title, string message);

        Task<RSRDetailsInfo> GetRSRDetailsAsync(string rsrId, string hiid, string btAddress, bool includeRsrPackage = false);

        Task<List<RSRResponseInfo>> GetRSRStatusListAsync();
    }
}
