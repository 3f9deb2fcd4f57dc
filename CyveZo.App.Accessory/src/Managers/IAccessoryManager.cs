/*
 * Contract for the store of accessory devices, keyed by UUID, with add, update and delete
 * operations. Events are raised for additions, deletions and renames, and devices built from a
 * live BLE device receive a manager as their owner.
 */
using System;
using System.Collections.Generic;
using CyveZo.App.Accessory.Device;

namespace CyveZo.App.Accessory.Managers
{
    public interface IAccessoryManager
    {
        List<IAccessoryDevice> StoredDevices();
        List<IAccessoryDevice> KnownStoredDevices();
        IAccessoryDevice GetDevice(Guid deviceUUID);
        void AddDevice(IAccessoryDevice accessoryDevice);
        void UpdateDevice(IAccessoryDevice accessoryDevice);
        void DeleteDevice(Guid deviceUUID, bool isDemoDevice = false);
        event EventHandler<IAccessoryDevice> DeviceAdded;
        event EventHandler<Guid> DeviceDeleted;
        event EventHandler<IAccessoryDevice> DeviceRenamed;
    }
}
