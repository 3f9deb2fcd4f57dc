/*
 * View model exposing four connection options backed by the persistence manager: disconnect on
 * background, BLE connection, scan discovery and paired-device discovery. Values are read once in
 * the constructor. Each setter caches the new value, notifies bindings through SetProperty, and
 * writes to persistence only when the value differs from the cached one.
 */
using Common;
using Gandalf.Extensions;
using Gandalf.Helpers;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Model;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using Persistence;

namespace Gandalf.Managers
{
    public class ConnectionConfigurationManager : MvxViewModel, IConnectionManagerConfiguration
    {
        private IPersistenceManager persistenceManager;

        public ConnectionConfigurationManager(IPersistenceManager persistenceManager)
        {
            this.persistenceManager = persistenceManager;
            // Each setting is read through the persistence overload that takes no argument; the
            // overload taking a bool writes it.
            this.disconnectWhenGoingToBackground = this.persistenceManager.DisconnectWhenGoingToBackground();
            this.bleConnectionEnabled = this.persistenceManager.BLEConnectionEnabled();
            this.useScanForDiscovery = this.persistenceManager.UseScanForDiscovery();
            this.usePairedDevicesForDiscovery = this.persistenceManager.UsePairedDevicesForDiscovery();
        }

        private bool disconnectWhenGoingToBackground;

        public bool DisconnectWhenGoingToBackground
        {
            get { return disconnectWhenGoingToBackground; }
            set
            {
                // SetProperty returns false for an unchanged value, so assigning the same value
                // neither notifies bindings nor writes to persistence; the other three properties
                // follow this pattern.
                if (SetProperty(ref disconnectWhenGoingToBackground, value))
                {
                    persistenceManager.DisconnectWhenGoingToBackground(value);
                }
            }
        }

        private bool bleConnectionEnabled;

        public bool BLEConnectionEnabled
        {
            get { return bleConnectionEnabled; }
            set
            {
                if (SetProperty(ref bleConnectionEnabled, value))
                {
                    persistenceManager.BLEConnectionEnabled(value);
                }
            }
        }

        private bool useScanForDiscovery;

        public bool UseScanForDiscovery
        {
            get { return useScanForDiscovery; }
            set
            {
                if (SetProperty(ref useScanForDiscovery, value))
                {
                    persistenceManager.UseScanForDiscovery(value);
                }
            }
        }

        private bool usePairedDevicesForDiscovery;

        public bool UsePairedDevicesForDiscovery
        {
            get { return usePairedDevicesForDiscovery; }
            set
            {
                if (SetProperty(ref usePairedDevicesForDiscovery, value))
                {
                    persistenceManager.UsePairedDevicesForDiscovery(value);
                }
            }
        }
    }
}
