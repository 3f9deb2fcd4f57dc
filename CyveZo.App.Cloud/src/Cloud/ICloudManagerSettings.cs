using Common;
using Persistence;

namespace Cloud
{
    /// <summary>
    /// What the platform hands the cloud manager: where it keeps files and settings, whether it
    /// registers the devices it already knows, and the network it watches.
    /// </summary>
    public interface ICloudManagerSettings
    {
        IFileSystemAdapter FileSystemAdapter { get; }

        IPersistenceManager SettingsManager { get; }

        bool RegisterKnownDevices { get; }

        INetworkMonitor NetworkMonitor { get; }
    }
}
