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
    }
}
