using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Gandalf.ViewModels.OpenTok;

namespace Gandalf.Managers.VoipManager
{
    /// <summary>
    ///  Defines the state of the Voip system.
    /// </summary>
    public interface IVoipManager
    {
        /// <summary>
        /// Raised when call properties change, such as ActiveCall, IsConnecting or IsConnected.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Send a message to the foreground ViewModel requesting that the device should immediately end the current call.
        /// </summary>
        System.Threading.Tasks.Task EndCallAsync(ActiveCallbackDelegate completionHandler);

        /// <summary>
        /// Actively end the call if we can.
        /// </summary>
        void RequestSystemToEndCall();

        /// <summary>
        /// Clears the active call.
        /// </summary>
        void ClearActiveCall();

        /// <param name="muted">if set to <c>true</c> [muted].</param>
        void RequestSystemToMuteMicrophone(bool muted);

        /// <summary>
        /// Null when no call is active; ClearActiveCall resets it.
        /// </summary>
        VoipCallInfo ActiveCall { get; set; }

        bool IsConnecting { get; set; }

        bool IsConnected { get; set; }

        /// <summary>
        /// The overloads match the active call by session id or by the platform call id.
        /// </summary>
        bool IsInCall();
        bool IsInCall(string sessionId);
        bool IsInCall(object callID);

        // Used to communicate between the audio session and the basic info view model
        bool IsMicrophoneMuted { get; set; }

        /// <summary>
        /// Whether the call service is bound.
        /// </summary>
        bool IsBound { get; set; }

        /// <summary>
        /// Id of the basic info view model shown during the call, kept so messages reach the right
        /// instance.
        /// </summary>
        System.Guid BasicInfoViewModelId { get; set; }

        /// <summary>
        /// Send a message the foreground ViewModel requesting that the device should arrange to answer the incoming call.
        /// </summary>
        /// <param name="callInfo"></param>
        /// <param name="completionHandler"></param>
        void AnswerCall(VoipCallInfo callInfo, ActiveCallbackDelegate completionHandler);

        /// <summary>
        /// Actively answer the call if we can.
        /// </summary>
        void RequestSystemToAnswerCall();

        /// <summary>
        /// Gets or sets the live assistance view model.
        /// </summary>
        LiveAssistanceViewModel LiveAssistanceViewModel { get; set; }

        /// <summary>
        /// Raised when the user, not the remote side, ends the call.
        /// </summary>
        event EventHandler UserInitiatedEndCall;

        event EventHandler DeviceStoppedRinging;

        /// <summary>
        /// Lets a paused end-call sequence go on.
        /// </summary>
        void SignalEndCallCanContinue();
    }

    /// <summary>
    /// Callbacks for the call state; ActiveCallbackDelegate reports whether the request succeeded.
    /// </summary>
    public delegate void ActiveCallStateChangedDelegate();

    public delegate void ActiveCallbackDelegate(bool successful);

    public delegate void ActiveCallIsMutedDelegate(bool isMuted);
}
