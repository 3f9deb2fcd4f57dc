/*
 * Sends one tracking event per step of a live assistance call, each named "LiveAssistance." plus
 * the method name, with one entry per parameter. Each method only forwards its arguments to
 * GandalfEvent.Send in parameter order, which is how values are matched to keys; reordering one
 * list without the other puts values under the wrong keys. Methods without parameters send an
 * event with empty data.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// A live assistance call from the checklist to its end: session, chat, remote fitting.
    /// </summary>
    public interface ILiveAssistanceEvent : ITrackingEvent
    {
        void ChecklistOpened(bool connected, bool batteryOk, bool mobilePowerOk, bool internetEnabled, bool microphoneGranted, bool cameraGranted);
        void NativeSettingsOpened(bool microphoneGranted, bool cameraGranted);
        /// <summary>
        /// rating and textlines may be null, and a null is written as an empty string, so both
        /// entries are present either way.
        /// </summary>
        void SessionStarted(bool successful, string resultDescription, string servicePackageId, int? rating, int? textlines);
        void NoResponseForCallAcceptedReceived();
        void SessionFailed(int errorCode);
        void SessionAudioChanged(bool audioDisabled);
        void SessionVideoChanged(bool videoDisabled);
        void SessionChatStarted();
        void SessionHangup(bool confirmed);
        void FittingStarted();
        /// <summary>
        /// progress is written with the invariant culture, so 0.25 is sent as "0.25" with a dot
        /// whatever the phone's locale.
        /// </summary>
        void CalibrationStarted(float progress);
        void CalibrationInProgress(float progress);
        void CalibrationEnded(bool successful);
        void FittingEnded(bool failed);
        void SessionWillEnd(string reason);
        void SessionEnded(string sessionEndedState, bool errorHappened);
        /// <summary>
        /// Each flag tells whether that field of the notification was null; only the flags are
        /// sent, never the field values.
        /// </summary>
        void InvalidNotificationReceived(bool sessionIdIsNull, bool tokenIdIsNull, bool hasVideoIsNull, bool callerNameIsNull, bool apiKeyIsNull);
        void SessionNotAnswered();
        void CallRejectedDueToPermissions(bool microphoneDenied, bool cameraDenied, bool manageOwnCallsDenied);
        void AudioRouteWasChanged(string oldRoute, string newRoute, bool isAshaSystem);
    }

    public class LiveAssistanceEvent : GandalfEvent, ILiveAssistanceEvent
    {
        public LiveAssistanceEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        /// <summary>
        /// Send indexes values by parameter position, so the argument list must also match in
        /// count: a missing argument throws IndexOutOfRangeException, and extra arguments are
        /// ignored.
        /// </summary>
        public void ChecklistOpened(bool connected, bool batteryOk, bool mobilePowerOk, bool internetEnabled, bool microphoneGranted, bool cameraGranted)
            => Send(MethodBase.GetCurrentMethod(), connected, batteryOk, mobilePowerOk, internetEnabled, microphoneGranted, cameraGranted);

        public void NativeSettingsOpened(bool microphoneGranted, bool cameraGranted)
            => Send(MethodBase.GetCurrentMethod(), microphoneGranted, cameraGranted);

        public void SessionStarted(bool successful, string resultDescription, string servicePackageId, int? rating, int? textlines)
            => Send(MethodBase.GetCurrentMethod(), successful, resultDescription, servicePackageId, rating, textlines);

        /// <summary>
        /// With no parameters, Send gets an empty values array and the event carries an empty
        /// dictionary.
        /// </summary>
        public void NoResponseForCallAcceptedReceived()
            => Send(MethodBase.GetCurrentMethod());

        /// <summary>
        /// errorCode is sent as decimal text, so -1 becomes "-1".
        /// </summary>
        public void SessionFailed(int errorCode)
            => Send(MethodBase.GetCurrentMethod(), errorCode);

        public void SessionAudioChanged(bool audioDisabled)
            => Send(MethodBase.GetCurrentMethod(), audioDisabled);

        public void SessionVideoChanged(bool videoDisabled)
            => Send(MethodBase.GetCurrentMethod(), videoDisabled);

        public void SessionChatStarted()
            => Send(MethodBase.GetCurrentMethod());

        public void SessionHangup(bool confirmed)
            => Send(MethodBase.GetCurrentMethod(), confirmed);

        public void FittingStarted()
            => Send(MethodBase.GetCurrentMethod());

        public void CalibrationStarted(float progress)
            => Send(MethodBase.GetCurrentMethod(), progress);

        /// <summary>
        /// Uses the same progress key as CalibrationStarted; the two are told apart only by the
        /// event name.
        /// </summary>
        public void CalibrationInProgress(float progress)
            => Send(MethodBase.GetCurrentMethod(), progress);

        public void CalibrationEnded(bool successful)
            => Send(MethodBase.GetCurrentMethod(), successful);

        /// <summary>
        /// The flag's sense is reversed from CalibrationEnded: here true means failed, there true
        /// means successful.
        /// </summary>
        public void FittingEnded(bool failed)
            => Send(MethodBase.GetCurrentMethod(), failed);

        public void SessionWillEnd(string reason)
            => Send(MethodBase.GetCurrentMethod(), reason);

        public void SessionEnded(string sessionEndedState, bool errorHappened)
            => Send(MethodBase.GetCurrentMethod(), sessionEndedState, errorHappened);

        public void InvalidNotificationReceived(bool sessionIdIsNull, bool tokenIdIsNull, bool hasVideoIsNull, bool callerNameIsNull, bool apiKeyIsNull)
            => Send(MethodBase.GetCurrentMethod(), sessionIdIsNull, tokenIdIsNull, hasVideoIsNull, callerNameIsNull, apiKeyIsNull);

        public void SessionNotAnswered()
            => Send(MethodBase.GetCurrentMethod());

        public void CallRejectedDueToPermissions(bool microphoneDenied, bool cameraDenied, bool manageOwnCallsDenied)
            => Send(MethodBase.GetCurrentMethod(), microphoneDenied, cameraDenied, manageOwnCallsDenied);

        /// <summary>
        /// isAshaSystem is sent as True or False alongside the two route strings.
        /// </summary>
        public void AudioRouteWasChanged(string oldRoute, string newRoute, bool isAshaSystem)
            => Send(MethodBase.GetCurrentMethod(), oldRoute, newRoute, isAshaSystem);
    }
}
