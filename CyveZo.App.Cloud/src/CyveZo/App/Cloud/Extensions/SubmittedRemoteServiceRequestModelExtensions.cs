/*
 * Builds an RSRResponseInfo from a submitted remote service request, mapping its status through
 * ToRSRStatus; a null request gives null.
 */
using Model;
using CyveZo.XPlatform.CloudCommonData.Models;
using System.Linq;

namespace Cloud.Extensions
{
    internal static class SubmittedRemoteServiceRequestModelExtensions
    {
        public static RSRResponseInfo ToRSRResponseInfo(
            this RemoteServiceRequestDataModel request)
        {
            if (request == null)
            {
                return null;
            }

            // Only the first listed instrument is used; an empty list leaves HiId and BTAddress
            // null.
            HearingInstrumentDataModel hearingInstrument = request.HearingInstruments.FirstOrDefault();
            return new RSRResponseInfo
            {
                Description = request.Description,
                AutoReplyMessage = request.AutoReplyMsg,
                DispenserMessage = request.DispenserMsg,
                Status = request.RSRStatus.ToRSRStatus(),
                Id = request.RSRID,
                ReceivedDate = request.ReceivedDate,
                HiId = hearingInstrument?.HIID,
                BTAddress = hearingInstrument?.BTAddress
            };
        }
    }
}
