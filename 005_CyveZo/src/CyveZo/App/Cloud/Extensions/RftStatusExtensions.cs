using CyveZo.App.Model;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.App.Cloud.Extensions
{
    /// <summary>
    /// Maps the app's fine-tuning status to the cloud enum, value for value.
    /// </summary>
    internal static class RftStatusExtensions
    {
        /// <summary>
        /// The eight statuses are listed one by one, so a status added on the app side throws
        /// IndexOutOfRangeException until it gets its own case here.
        /// </summary>
        public static XPlatform.CloudCommonData.RFTStatus ToCloudStatus(this RFTStatus status)
        {
            switch (status)
            {
                case RFTStatus.Undefined:
                    return XPlatform.CloudCommonData.RFTStatus.Undefined;
                case RFTStatus.AcceptedAndAppliedByApp:
                    return XPlatform.CloudCommonData.RFTStatus.AcceptedAndAppliedByApp;
                case RFTStatus.DeletedByDispenser:
                    return XPlatform.CloudCommonData.RFTStatus.DeletedByDispenser;
                case RFTStatus.DownloadedByApp:
                    return XPlatform.CloudCommonData.RFTStatus.DownloadedByApp;
                case RFTStatus.Failed:
                    return XPlatform.CloudCommonData.RFTStatus.Failed;
                case RFTStatus.RejectedByApp:
                    return XPlatform.CloudCommonData.RFTStatus.RejectedByApp;
                case RFTStatus.SavedInCloud:
                    return XPlatform.CloudCommonData.RFTStatus.SavedInCloud;
                case RFTStatus.SentToApp:
                    return XPlatform.CloudCommonData.RFTStatus.SentToApp;
                default:
                    throw new System.IndexOutOfRangeException();
            }
        }
    }
}
