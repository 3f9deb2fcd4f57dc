/*
 * Turns a ROS push payload into a notification info holding a type, the message text and an RsrId.
 * The payload is either a string dictionary from a Firebase message or an Android Bundle carried
 * on an Intent. Both Parse overloads read the same keys and then pass the raw type string to
 * PopulateInstance. PopulateInstance maps the known strings to RosRemoteNotificationType values
 * and any other string to Default. Default makes IsValid false, which is how callers tell ROS
 * payloads apart from other pushes.
 */
using System.Collections.Generic;

using Android.OS;

using Gandalf.ROS;

using Gandalf.Classes;

namespace Gandalf.Droid.Platform.Notifications
{
    public class AndroidRosRemoteNotificationInfo : RosRemoteNotificationInfo
    {
        public const string MessageDataType = "message";

        /// <summary>
        /// A blank or unrecognised type string yields Default, so Default also means "not a ROS
        /// notification" here.
        /// </summary>
        public bool IsValid => NotificationType != RosRemoteNotificationType.Default;
        public string Message { get; private set; }

        public static AndroidRosRemoteNotificationInfo Parse(IDictionary<string, string> data)
        {
            AndroidRosRemoteNotificationInfo instance = new AndroidRosRemoteNotificationInfo();

            if (data != null)
            {
                string typeValue = data[messageKeyType];

                // Message and RsrId are optional, and a missing key leaves that property unset.
                if (data.ContainsKey(MessageDataType))
                {
                    instance.Message = data[MessageDataType];
                }
                if (data.ContainsKey("gn-rsr-id"))
                {
                    instance.RsrId = data["gn-rsr-id"];
                }

                PopulateInstance(instance, typeValue);
            }

            return instance;
        }

        public static AndroidRosRemoteNotificationInfo Parse(Bundle data)
        {
            AndroidRosRemoteNotificationInfo instance = new AndroidRosRemoteNotificationInfo();

            if (data != null)
            {
                //Mapping intent values same as  android notificationInfo -> keys
                string typeValue = data.GetString(messageKeyType);
                // Bundle.GetString returns null for an absent key, so no presence check is needed
                // on this path.
                instance.Message = data.GetString(AndroidRosRemoteNotificationInfo.MessageDataType);
                instance.RsrId = data.GetString("gn-rsr-id");

                PopulateInstance(instance, typeValue);
            }

            return instance;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. For example, "rft" or " RFT" passes the blank
        /// check but falls to the default branch.
        /// </summary>
        private static void PopulateInstance(AndroidRosRemoteNotificationInfo instance, string typeValue)
        {
            //Check the type is provided else set as default.
            if (!string.IsNullOrWhiteSpace(typeValue))
            {
                switch (typeValue)
                {
                    case "RFT":
                        instance.NotificationType = RosRemoteNotificationType.RFT;
                        break;
                    case "RFU":
                        instance.NotificationType = RosRemoteNotificationType.RFU;
                        break;
                    case "CloseRSR":
                        instance.NotificationType = RosRemoteNotificationType.CloseRSR;
                        break;
                    // The rating wire strings differ from the enum names: "RFTRating" becomes
                    // FPRRatingRequest, and the Reminder and Final variants map the same way.
                    case "RFTRating":
                        instance.NotificationType = RosRemoteNotificationType.FPRRatingRequest;
                        break;
                    case "RFTRatingReminder":
                        instance.NotificationType = RosRemoteNotificationType.FPRRatingRequestReminder;
                        break;
                    case "RFTRatingFinal":
                        instance.NotificationType = RosRemoteNotificationType.FPRRatingRequestFinal;
                        break;

                    default:
                        instance.NotificationType = RosRemoteNotificationType.Default;
                        break;
                }
            }
            else
            {
                instance.NotificationType = RosRemoteNotificationType.Default;
            }
        }
    }
}
