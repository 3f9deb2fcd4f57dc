using System;
using System.Collections.Generic;
using Common.Logging;

namespace Gandalf.Droid.Platform.Notifications
{
    public class AndroidVoipNotificationInfo
    {
        protected const string StartCallTypeStringValue = "StartCall";
        protected const string CancelCallTypeStringValue = "CancelCall";

        public enum AndroidVoipNotificationType
        {
            StartCall,
            CancelCall,
            NotSupported
        }

        public const string MessageDataType = "message";
        public const string messageKeyType = "gn-type";
        public const string messageKeyVoipType = "type";

        /// <summary>
        /// Null data gives an info with the default type StartCall and no call fields. A missing
        /// "type" key throws KeyNotFoundException, since the indexer is used.
        /// </summary>
        public static AndroidVoipNotificationInfo Parse (IDictionary<string, string> data)
        {
            var notificationInfo = new AndroidVoipNotificationInfo();

            if (data != null)
            {
                // Type of the action.
                var voipActionType = data[messageKeyVoipType];
                
                if (!string.IsNullOrWhiteSpace(voipActionType))
                {
                    switch (voipActionType)
                    {
                        case StartCallTypeStringValue:
                            notificationInfo.NotificationType = AndroidVoipNotificationType.StartCall;
                            // This replaces the object whose type was just set, so the returned
                            // info keeps the type only because StartCall is the enum's default
                            // value.
                            notificationInfo = HandleStartCallNotification (data);
                            break;

                        case CancelCallTypeStringValue:
                            notificationInfo.NotificationType = AndroidVoipNotificationType.CancelCall;
                            break;

                        // Unknown types such as "Ring" are treated as StartCall, so NotSupported
                        // is never produced by Parse.
                        default:
                            // Any other type is handled as a start call.
                            notificationInfo.NotificationType = AndroidVoipNotificationType.StartCall;
                            notificationInfo = HandleStartCallNotification (data);
                            break;
                    }
                }
            }

            return notificationInfo;
        }

        /// <summary>
        /// Base of this call backs
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Type of this voip call.
        /// </summary>
        public AndroidVoipNotificationType NotificationType { get; protected set; }

        /// <summary>
        /// Session id of this call.
        /// </summary>
        public string SessionId { get; private set; }

        /// <summary>
        /// Token id to join the call.
        /// </summary>
        public string TokenId { get; private set; }

        /// <summary>
        /// Bool flag to specify whether this call has video.
        /// </summary>
        public string HasVideoObj { get; private set; }

        /// <summary>
        /// Callers name.
        /// </summary>
        public string CallerName { get; private set; }

        /// <summary>
        /// Api Key to join the call.
        /// </summary>
        public string ApiKey { get; private set; }

        /// <summary>
        /// Flag to control suspending of the rendezvous service...
        /// </summary>
        public bool SuspendRendezvousService { get; set; } = false;

        /// <summary>
        /// Every key except "suspendrendezvousservice" must be present, or the indexer throws. The
        /// flag is true for "true" in any case, or for "1"; for example "True" and "1" give true,
        /// "yes" gives false.
        /// </summary>
        private static AndroidVoipNotificationInfo HandleStartCallNotification (IDictionary<string, string> apsDict)
        {
            return new AndroidVoipNotificationInfo
            {
                SessionId = apsDict["sessionid"],
                TokenId = apsDict["tokenid"],
                HasVideoObj = apsDict["hasvideo"],
                CallerName = apsDict["callername"],
                ApiKey = apsDict["apikey"],
                SuspendRendezvousService = apsDict.ContainsKey("suspendrendezvousservice") ? (apsDict["suspendrendezvousservice"].ToLower() == true.ToString().ToLower() || apsDict["suspendrendezvousservice"].ToString() == "1") : false
            };

        }

        /// <summary>
        /// Parse never sets NotSupported, so parsed infos are always valid.
        /// </summary>
        public bool IsValid => this.NotificationType != AndroidVoipNotificationType.NotSupported;

    }
}
