using System;

namespace Gandalf.OpenTok.SignalProtocol
{
    /// <summary>
    /// Each member's name is used as the signal tag on the wire, so renaming a member breaks
    /// compatibility with the other side.
    /// </summary>
    public enum DataChannel
    {
        /// <summary>
        /// Unknown data channel;
        /// </summary>
        Undefined,
        /// <summary>
        /// indicates a fitting action information, such as: Saving started, Saving succeeded, Calibration completed etc.
        /// </summary>
        ActionInfoMessage,
        /// <summary>
        /// Chat message for Remote fitting
        /// </summary>
        ChatMessage,
        /// <summary>
        /// Mute microphone
        /// </summary>
        MuteMicrophone,
        /// <summary>
        /// Unmute microphone
        /// </summary>
        UnmuteMicrophone,
        /// <summary>
        /// Fsw verion messages
        /// </summary>
        FswVersion,
        /// <summary>
        /// app verion messages
        /// </summary>
        AppVersion,
        /// <summary>
        /// Command request message
        /// </summary>
        CommandRq,
        /// <summary>
        /// Command response message;
        /// </summary>
        CommandRs,
        /// <summary>
        /// Save request message;
        /// </summary>
        SaveRq,
        /// <summary>
        /// Save response message;
        /// </summary>
        SaveRs,
        /// <summary>
        /// Handshake information, 
        /// </summary>
        HandshakeInfo,
        /// <summary>
        /// Device information from FSW
        /// </summary>
        DeviceInfoMessage,
        /// <summary>
        /// Ratatosk version messages
        /// </summary>
        RatatoskVersion,
        /// <summary>
        /// Io device information from FSW
        /// </summary>
        IODeviceInfoMessage,
        /// <summary>
        /// Sleep device information from FSW
        /// </summary>
        SleepDeviceInfoMessage,
        /// <summary>
        /// used on remote side channel
        /// </summary>
        LoadDeviceSettings,
        /// <summary>
        /// used on remote side channel
        /// </summary>
        OriginalOrChangedModifiers,
        /// <summary>
        /// under the hood test
        /// </summary>
        UnderTheHoodTestData,
        /// <summary>
        /// Lock new notes for remote fitting
        /// </summary>
        LockNewNotes,
        /// <summary>
        /// Unlock new notes for remote fitting
        /// </summary>
        UnlockNewNotes,
        /// <summary>
        /// used for query requests when multiple queries are sent at the same time
        /// </summary>
        MultipleQuery,
        /// <summary>
        /// used for responses to query requests
        /// </summary>
        MultipleQueryResponse,
        /// <summary>
        /// used for getting live gain from ST
        /// </summary>
        LiveGain,
        /// <summary>
        /// For informing FSW that remote is connected
        /// </summary>
        RemoteConnected
    }
}
