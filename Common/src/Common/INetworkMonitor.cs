using System;

namespace Common
{
    /// <summary>
    /// Tells whether the phone has a network connection, and when that changes; the platform
    /// implements it.
    /// </summary>
    public interface INetworkMonitor
    {
        bool IsNetworkAvailable { get; }

        event EventHandler StatusChanged;

        /// <summary>
        /// The kind of connection (Wifi, 4G, …) for reports; "Unknown" when there is none.
        /// </summary>
        string GetNetworkType();

        /// <summary>
        /// Estimated bandwidths in kbit/s, null when unknown.
        /// </summary>
        int? GetDownSpeed();

        int? GetUpSpeed();
    }
}
