/*
 * Settings object handed to cloud code. The constructor fills it once from the MvvmCross container
 * and the Singleton registry, and it is read-only after that.
 */
using Cloud;
using Common;
using MvvmCross.Platform;
using Persistence;

namespace Gandalf.Droid.Platform.Cloud
{
    public class AndroidCloudManagerSettings : ICloudManagerSettings
    {
        public AndroidCloudManagerSettings()
        {
            // Mvx.GetSingleton resolves from the MvvmCross container, so the file adapter and
            // network monitor must be registered before this object is built.
            FileSystemAdapter = Mvx.GetSingleton<IFileSystemAdapter>();
            SettingsManager = Singleton.Get<IPersistenceManager>().Result;
            NetworkMonitor = Mvx.GetSingleton<INetworkMonitor>();
        }

        public IFileSystemAdapter FileSystemAdapter
        {
            get;
            private set;
        }
        public IPersistenceManager SettingsManager
        {
            get;
            private set;
        }
        /// <summary>
        /// Nothing here assigns this, so it stays false.
        /// </summary>
        public bool RegisterKnownDevices
        {
            get;
            private set;
        }

        public INetworkMonitor NetworkMonitor
        {
            get;
            private set;
        }
    }
}
