// Stand-in for Mono.Android (not served): Android.Telecom.Connection, one call of a connection service.
using System;
using Android.Runtime;

namespace Android.Telecom
{
    /// <summary>
    /// Keeps the call's state, caller, address and audio route.
    /// </summary>
    public abstract class Connection : Java.Lang.Object
    {
        protected Connection()
        {
        }

        protected Connection(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ConnectionState State { get; private set; } = ConnectionState.New;

        public ConnectionProperties ConnectionProperties { get; set; }

        public bool AudioModeIsVoip { get; set; }

        public string CallerDisplayName { get; private set; }

        public Net.Uri Address { get; private set; }

        public DisconnectCause DisconnectCause { get; private set; }

        public CallAudioState CallAudioState { get; private set; }

        public void SetCallerDisplayName(string callerDisplayName, Presentation presentation) => CallerDisplayName = callerDisplayName;

        public void SetAddress(Net.Uri address, Presentation presentation) => Address = address;

        public void SetInitializing() => State = ConnectionState.Initializing;

        public void SetActive() => State = ConnectionState.Active;

        public void SetDisconnected(DisconnectCause disconnectCause)
        {
            DisconnectCause = disconnectCause;
            State = ConnectionState.Disconnected;
        }

        public void Destroy()
        {
        }

        /// <summary>
        /// Routes the call's sound and tells the connection of the new audio state.
        /// </summary>
        public void SetAudioRoute(CallAudioRoute route)
        {
            // The route takes effect at once and the callback runs before returning; Android sends
            // the request to Telecom and reports the new state later.
            CallAudioState = new CallAudioState(CallAudioState?.IsMuted ?? false, route, CallAudioState.SupportedRoutes);
            OnCallAudioStateChanged(CallAudioState);
        }

        public virtual void OnCallAudioStateChanged(CallAudioState state)
        {
        }

        /// <summary>
        /// Android's default hold and unhold do nothing; this stub changes State itself.
        /// </summary>
        public virtual void OnHold() => State = ConnectionState.Holding;

        public virtual void OnUnhold() => State = ConnectionState.Active;

        public virtual void OnAnswer()
        {
        }

        public virtual void OnReject()
        {
        }

        public virtual void OnDisconnect()
        {
        }

        public virtual void OnShowIncomingCallUi()
        {
        }
    }
}
