/*
 * Base for remote notification payloads. The constants name the payload keys, the type values read
 * under the type key and the rate-now and rate-later action ids. Because the RsrId setter is
 * protected, only subclasses fill it.
 */
using Cloud;
using Common.Logging;
using Newtonsoft.Json;
using Gandalf.ROS.Common;

namespace Gandalf.ROS
{
    /*
    gn-type: "RFT"
    gn-rsr-id: "DM-151112-777900"*/
    public abstract class RosRemoteNotificationInfo
    {
        protected const string RftTypeStringValue = "RFT";
        protected const string RfuTypeStringValue = "RFU";
        protected const string CloseRsrTypeStringValue = "CloseRSR";
        protected const string RftRatingTypeStringValue = "RFTRating";
        protected const string RftRatingReminderTypeStringValue = "RFTRatingReminder";
        protected const string RftRatingFinalTypeStringValue = "RFTRatingFinal";
        /// <summary>
        /// Holds the same key text as TypeKey, but it is public, static and assignable.
        /// </summary>
        public static string messageKeyType = "gn-type";
        protected const string TypeKey = "gn-type";
        public const string RsrIdKey = "gn-rsr-id";
        protected const string RftRateNowActionID = "RFTRateNow";
        protected const string RftRateLaterActionID = "RFTRateLater";

        public RosRemoteNotificationType NotificationType { get; set; }
        public string RsrId { get; protected set; }
    }
}
