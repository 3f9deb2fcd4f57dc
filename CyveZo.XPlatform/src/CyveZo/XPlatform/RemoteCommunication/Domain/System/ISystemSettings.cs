using System;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System
{
    /// <summary>
    /// Settings of the remote peripheral that the platform may give.
    /// </summary>
    public interface ISystemSettings
    {
        /// <summary>
        /// How long a scan the fitting software asks for runs.
        /// </summary>
        TimeSpan ScanDuration { get; }
    }
}
