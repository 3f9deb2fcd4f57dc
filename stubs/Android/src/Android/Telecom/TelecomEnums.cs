// Stand-in for Mono.Android (not served): Android.Telecom enums: Causes, Presentation, ConnectionProperties, ConnectionState, CallAudioRoute, VideoProfileState.
using System;

namespace Android.Telecom
{
    public enum Causes
    {
        Unknown = 0,
        Error = 1,
        Local = 2,
        Remote = 3,
        Canceled = 4,
        Missed = 5,
        Rejected = 6,
        Busy = 7,
    }

    public enum Presentation
    {
        Allowed = 1,
        Restricted = 2,
        Unknown = 3,
    }

    /// <summary>
    /// Only the self-managed flag is declared; Android's Connection defines further property bits.
    /// </summary>
    [Flags]
    public enum ConnectionProperties
    {
        SelfManaged = 128,
    }

    public enum ConnectionState
    {
        Initializing = 0,
        New = 1,
        Ringing = 2,
        Dialing = 3,
        Active = 4,
        Holding = 5,
        Disconnected = 6,
    }

    [Flags]
    public enum CallAudioRoute
    {
        Earpiece = 1,
        Bluetooth = 2,
        WiredHeadset = 4,
        Speaker = 8,
    }

    public enum VideoProfileState
    {
        AudioOnly = 0,
        TxEnabled = 1,
        RxEnabled = 2,
        Bidirectional = 3,
    }
}
