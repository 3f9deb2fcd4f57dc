/*
 * Reports the stages of an incoming call to the cloud rendezvous service and queries a session's
 * status. Three in-memory lists of session ids record calls reported accepted, calls reported
 * rejected, and cancellations registered through UpdateCancellationHistory. The report methods
 * consult these lists, so a rejection is not sent after an acceptance or a cancellation and goes
 * out at most once per session. Dummy sessions and payloads flagged to suspend the rendezvous
 * service skip the cloud call, and session ids are shortened in log output.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Common.Logging;
using Plugin.DeviceInfo;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.ModelData;

namespace Gandalf.Managers.VoipManager
{
    public class VoipCloudWrapper : IVoipCloudWrapper
    {
        public VoipCloudWrapper(Cloud.ICloudManager cloudManager, IVoipManager voipManager)
        {
            _cloudManager = cloudManager ?? throw new ArgumentNullException(nameof(cloudManager));
            _voipManager = voipManager ?? throw new ArgumentNullException(nameof(voipManager));
        }

        /* Get status of the connection */
        public async Task<TeleAudiologySessionStatus> GetSessionStatusAsync(string sessionId)
        {
            // On Android no cloud query is made; callers get a default-constructed status.
            if(CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.Android)
            {
                return new TeleAudiologySessionStatus();
            }

            logger.Debug("Will get SESSION STATUS for sessionId = {0}", Truncate(sessionId));

            /* This method is used when the patient app begins ringing for the call to get the call status.
                If the status is open, it rings. Otherwise, it stops ringing.*/

            if (VoipCallInfo.IsDummyCall(sessionId))
            {
                logger.Debug("Is DUMMY CALL => Do not get status for sessionId = {0}", Truncate(sessionId));
                return new TeleAudiologySessionStatus();
            }

            var start = DateTime.Now;
            // The call is timed only for the log line that follows.
            var sessionStatus = await _cloudManager.Rendezvous.GetLiveAssistanceSessionStatusAsync(sessionId);
            logger.Debug("Did get SESSION STATUS for sessionId = {0} in {1} ms, FSWConnectionStatus = {2}, PatientConnectionStatus = {3}, RejectedReason = {4}",
                          Truncate(sessionId), GetElapsed(start), sessionStatus.FSWConnectionStatus.ToString(), sessionStatus.PatientConnectionStatus.ToString(), sessionStatus.RejectedReason.ToString());

            return sessionStatus;
        }


        /// <summary>
        /// Returns whether the cloud still allows the event, logged as the call still being active.
        /// A suspended service returns true, a dummy session false, and a session already reported
        /// accepted true without another request.
        /// </summary>
        public async Task<bool> ReportCallReceivedAsync(VoipCallInfo callInfo)
        {
            var sessionId = callInfo.Payload.SessionId;

            logger.Debug("Will report call RECEIVED for sessionId = {0}", Truncate(sessionId));

            /* Every step of the call process has been followed with an update to the cloud 
                So that the cloud knows where in the process the patient currently is.
                This method notifies the cloud when the patient gets the notification
                that they have an incoming call. */

            if (callInfo.SuspendRendezvousService)
            {
                logger.Debug("Rendezvous service is suspended => Do not report for sessionId = {0}", Truncate(sessionId));
                return true;
            }

            if (VoipCallInfo.IsDummyCall(sessionId))
            {
                logger.Debug("Is DUMMY CALL => Do not report for sessionId = {0}", Truncate(sessionId));
                return false;
            }

            if (DidReportCallAccepted(sessionId))
            {
                logger.Debug("Did already report call {0} for sessionId = {1}", "ACCEPTED", Truncate(sessionId));
                return true;
            }

            var start = DateTime.Now;
            var result = await _cloudManager.Rendezvous.NotifyLiveAssistanceConnectionEventAsync(sessionId, TAAppConnectionStatus.NotifyReceived);
            logger.Debug("Did report call RECEIVED for sessionId = {0} in {1} ms, cloud responded {2}",
                          Truncate(sessionId), GetElapsed(start), result == null || !result.IsEventAllowed ? "call is no longer active" : "call is still active");

            // A null response counts as not allowed, so the caller sees false.
            return result?.IsEventAllowed ?? false;
        }

        public async Task<bool> ReportCallAcceptedAsync(VoipCallInfo callInfo)
        {
            var sessionId = callInfo.Payload.SessionId;

            logger.Debug("Will report call ACCEPTED for sessionId = {0}", Truncate(sessionId));

            /* Every step of the call process has been followed with an update to the cloud 
                So that the cloud knows where in the process the patient currently is.
                This method notifies the cloud when the patient accepts the incoming call. */

            if (callInfo.SuspendRendezvousService)
            {
                logger.Debug("Rendezvous service is suspended => Do not report for sessionId = {0}", Truncate(sessionId));
                return true;
            }

            if (VoipCallInfo.IsDummyCall(sessionId))
            {
                logger.Debug("Is DUMMY CALL => Do not report for sessionId = {0}", Truncate(sessionId));
                return false;
            }

            // A registered cancellation makes acceptance return false without contacting the
            // cloud.
            if (DidReceiveCancellation(sessionId))
            {
                logger.Debug("Did already receive {0} for sessionId = {1}", "CANCELLATION", Truncate(sessionId));
                return false;
            }

            // The session is recorded as accepted before the request, so a later rejection report
            // for it is skipped even if this request fails or the cloud reports the call inactive.
            UpdateCallAcceptedHistory(sessionId);
            var start = DateTime.Now;
            try
            {
                var result = await _cloudManager.Rendezvous.NotifyLiveAssistanceConnectionEventAsync(sessionId, TAAppConnectionStatus.UserAccepted);
                logger.Debug("Did report call ACCEPTED for sessionId = {0} in {1} ms, cloud responded {2}",
                              Truncate(sessionId), GetElapsed(start), result == null || !result.IsEventAllowed ? "call is no longer active" : "call is still active");

                return result?.IsEventAllowed ?? false;
            }
            catch (Exception ex)
            {
                // Exceptions from this request are logged and turned into false, while the
                // received and rejected reports let theirs reach the caller.
                logger.Debug("Did not report to cloud, failed with Exception : {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Guards run in order: already rejected, already accepted, cancelled, dummy, suspended;
        /// any match returns without reporting. A session that passes all of them is recorded as
        /// rejected and then reported with the reason code; the cloud's answer is only logged.
        /// </summary>
        public async Task ReportCallRejectedAsync(VoipCallInfo callInfo, TAAppRejectedReasonCode reasonCode)
        {
            var sessionId = callInfo.Payload.SessionId;
            logger.Debug("Will report call REJECTED, sessionId = {0}, reasonCode={1}", Truncate(sessionId), reasonCode.ToString());

            /* Every step of the call process has been followed with an update to the
                cloud. At the end, regardless of whether or not it was a success, and
                regardless of which side ended the call, we report the final disposition
                to the cloud. */

            if (DidReportCallRejected(sessionId))
            {
                logger.Debug("Did already report call {0} for sessionId = {1}", "REJECTED", Truncate(sessionId));
                return;
            }

            if (DidReportCallAccepted(sessionId))
            {
                logger.Debug("Did already report call {0} for sessionId = {1}", "ACCEPTED", Truncate(sessionId));
                return;
            }

            if (DidReceiveCancellation(sessionId))
            {
                logger.Debug("Did already receive {0} for sessionId = {1}", "CANCELLATION", Truncate(sessionId));
                return;
            }

            if (VoipCallInfo.IsDummyCall(sessionId))
            {
                logger.Debug("Is DUMMY CALL => Do not report for sessionId = {0}", Truncate(sessionId));
                return;
            }

            if (callInfo.SuspendRendezvousService)
            {
                logger.Debug("Rendezvous service is suspended => Do not report for sessionId = {0}", Truncate(sessionId));
                return;
            }

            // Recorded before the await, so a second rejection for the same session arriving
            // during the request is skipped.
            UpdateCallRejectedHistory(sessionId);
            var start = DateTime.Now;
            var result = await _cloudManager.Rendezvous.NotifyLiveAssistanceConnectionEventAsync(sessionId, TAAppConnectionStatus.UserRejected, reasonCode);
            logger.Debug("Did report call REJECTED for {0} in {1} ms, cloud responded {2}", Truncate(sessionId), GetElapsed(start), result?.IsEventAllowed.ToString());
        }

        /// <summary>
        /// After this, accept and reject reports for the session are suppressed; adding the same id
        /// twice leaves a duplicate entry.
        /// </summary>
        public void UpdateCancellationHistory(string sessionId)
        {
            _cancellationHistory.Add(sessionId);
        }

        /// <summary>
        /// Lookups scan lists that nothing in this class ever clears, so they keep every session
        /// seen by this instance.
        /// </summary>
        private bool DidReportCallRejected(string sessionId)
        {
            return _callRejectedHistory.Contains(sessionId);
        }

        private bool DidReportCallAccepted(string sessionId)
        {
            return _callAcceptedHistory.Contains(sessionId);
        }

        private bool DidReceiveCancellation(string sessionId)
        {
            return _cancellationHistory.Contains(sessionId);
        }

        private void UpdateCallRejectedHistory(string sessionId)
        {
            _callRejectedHistory.Add(sessionId);
        }

        private void UpdateCallAcceptedHistory(string sessionId)
        {
            _callAcceptedHistory.Add(sessionId);
        }

        #region Util

        private long GetElapsed(DateTime start)
        {
            // The cast drops the fractional milliseconds.
            return (long)DateTime.Now.Subtract(start).TotalMilliseconds;
        }

        /// <summary>
        /// Keeps the first and last four characters around "..."; e.g. "abcdefghij" (10 chars)
        /// becomes "abcd...ghij". Eight characters or fewer are returned whole, and null and empty
        /// map to readable markers.
        /// </summary>
        private string Truncate(string text)
        {
            if (text == null)
            {
                return "null";
            }

            if (text == string.Empty)
            {
                return "string.Empty";
            }

            var CHARACTERS_AT_BEGIN_AND_END_AFTER_TRUNCATE = 4;

            if (text.Length <= 2 * CHARACTERS_AT_BEGIN_AND_END_AFTER_TRUNCATE)
            {
                return text;
            }

            return text.Substring(0, CHARACTERS_AT_BEGIN_AND_END_AFTER_TRUNCATE) + "..." + text.Substring(text.Length - CHARACTERS_AT_BEGIN_AND_END_AFTER_TRUNCATE, CHARACTERS_AT_BEGIN_AND_END_AFTER_TRUNCATE);
        }
        #endregion
        #region Members
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<VoipCloudWrapper>();

        private readonly Cloud.ICloudManager _cloudManager;
        private readonly IVoipManager _voipManager;
        private List<string> _callRejectedHistory = new List<string>();
        private List<string> _callAcceptedHistory = new List<string>();
        private List<string> _cancellationHistory = new List<string>();
        #endregion
    }
}
