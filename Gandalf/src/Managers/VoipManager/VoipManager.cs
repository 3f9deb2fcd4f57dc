/*
 * Holds the data of an incoming VoIP call: an identifier, an acceptance time and a payload with
 * session, token, video flag, caller name and a flag to suspend rendezvous reporting. A fixed
 * session id marks dummy calls, which the boolean constructor can build and either IsDummyCall
 * overload detects.
 */
using System;

namespace Gandalf.Managers.VoipManager
{
    public class VoipCallInfo
    {
        public object CallID { get; set; }

        public bool SuspendRendezvousService
        {
            get
            {
                // Without a payload the service counts as not suspended, so cloud reports go
                // ahead.
                if (Payload == null)
                {
                    return false;
                }

                return Payload.SuspendRendezvousService;
            }
        }

        public DateTime Accepted { get; set; }

        public VoipPayload Payload { get; set; }

        public VoipCallInfo()
        {
        }

        public VoipCallInfo(bool initWithDummyPayload)
        {
            if (initWithDummyPayload)
            {
                // The dummy payload carries the dummy session id with empty key and token, video
                // on, and a single space as caller name.
                Payload = new VoipPayload()
                {
                    ApiKey = "",
                    SessionId = _dummySessionId,
                    TokenId = "",
                    HasVideo = true,
                    CallerName = " "
                };
            }
        }

        public bool IsDummyCall()
        {
            // A call without a payload is not treated as dummy.
            if (Payload == null)
            {
                return false;
            }

            return Payload.SessionId == _dummySessionId;
        }

        public static bool IsDummyCall(string sessionId)
        {
            return sessionId == _dummySessionId;
        }

        private static readonly String _dummySessionId = "dummy";
    }

    public class VoipPayload
    {
        public string ApiKey;
        public string SessionId;
        public string TokenId;
        public bool HasVideo;
        public string CallerName;
        public bool SuspendRendezvousService;

        /// <summary>
        /// Key names for reading payload values from an incoming message; MessageKeyReason has no
        /// matching field in this class.
        /// </summary>
        public const String MessageKeySession = "sessionid";
        public const String MessageKeyToken = "tokenid";
        public const String MessageKeyVideo = "hasvideo";
        public const String MessageKeyCallerName = "callername";
        public const String MessageKeyApiKey = "apikey";
        public const String MessageKeySuspendRendezvousService = "suspendrendezvousservice";

        public const String MessageKeyReason = "reason";

        public VoipPayload()
        {
        }

    }
}
