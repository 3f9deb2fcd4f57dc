using System;

namespace Gandalf.Managers.HearingSystemManager
{
    /// <summary>
    /// Manages HearingSystem connection states.
    /// </summary>
    public enum HearingSystemConnectedState
    {
        /// <summary>
        /// There is no connection to the hear+ app
        /// </summary>
        Disconnected,

        /// <summary>
        /// HearingSystem is partially connected to the app.
        /// </summary>
        /// <remarks>Known state in the HearingSystem State Machine</remarks>
        PartialConnected,

        /// <summary>
        /// HearingSystem is fully connected to the app.
        /// </summary>
        /// <remarks>Known state in the HearingSystem State Machine</remarks>
        FullConnected
    }

    /// <summary>
    /// Connection state of the hearing system, with events for its changes.
    /// </summary>
    public interface IHearingSystemManager
    {
        /// <summary>
        /// Time limit used while connecting.
        /// </summary>
        TimeSpan Timeout { get; set; }

        HearingSystemConnectedState ConnectedState { get; }

        event EventHandler<HearingSystemEventArgs> HearingSystemConnected;
        event EventHandler<HearingSystemEventArgs> HearingSystemConnecting; // Previously ConnectionStart
        event EventHandler<HearingSystemEventArgs> HearingSystemDisconnected; // Previously ConnectionLost
    }
}
