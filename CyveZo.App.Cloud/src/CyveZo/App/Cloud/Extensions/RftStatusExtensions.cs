/*
 * Translates each of the eight RFTStatus members to the same-named
 * CyveZo.XPlatform.CloudCommonData.RFTStatus member by name rather than by numeric cast, so the
 * two enums may number their values differently. Any value outside those eight throws
 * IndexOutOfRangeException.
 */
using Model;
using CyveZo.XPlatform.CloudCommonData;

namespace Cloud.Extensions
{
    internal static class RftStatusExtensions
    {
        public static CyveZo.XPlatform.CloudCommonData.RFTStatus ToCloudStatus(this RFTStatus status)
        {
            switch (status)
            {
                case RFTStatus.Undefined:
                    return CyveZo.XPlatform.CloudCommonData.RFTStatus.Undefined;
                case RFTStatus.AcceptedAndAppliedByApp:
                    return CyveZo.XPlatform.CloudCommonData.RFTStatus.AcceptedAndAppliedByApp;
                case RFTStatus.DeletedByDispenser:
                    return CyveZo.XPlatform.CloudCommonData.RFTStatus.DeletedByDispenser;
                case RFTStatus.DownloadedByApp:
                    return CyveZo.XPlatform.CloudCommonData.RFTStatus.DownloadedByApp;
                case RFTStatus.Failed:
                    return CyveZo.XPlatform.CloudCommonData.RFTStatus.Failed;
                case RFTStatus.RejectedByApp:
                    return CyveZo.XPlatform.CloudCommonData.RFTStatus.RejectedByApp;
                case RFTStatus.SavedInCloud:
                    return CyveZo.XPlatform.CloudCommonData.RFTStatus.SavedInCloud;
                case RFTStatus.SentToApp:
                    return CyveZo.XPlatform.CloudCommonData.RFTStatus.SentToApp;
                default:
                    // A member added to either enum needs its own case here, or conversion fails
                    // at run time.
                    throw new System.IndexOutOfRangeException();
            }
        }
    }
}
