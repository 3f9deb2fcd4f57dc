/*
 * Keeps accessory devices as one JSON array in a single user setting, and offers read, add, update
 * and delete over it. Every read deserializes the setting again, so callers get new objects each
 * time. Changing those objects does not touch storage until they are passed back through AddDevice
 * or UpdateDevice. Each write reads the current list, edits it and rewrites the whole setting, and
 * the DeviceAdded, DeviceDeleted and DeviceRenamed events fire after that write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CyveZo.App.Accessory.Device;
using Common.Logging;
using Persistence;

namespace CyveZo.App.Accessory.Managers
{
    public class AccessoryManager : IAccessoryManager
    {
        private const string StoredDevicesPersistenceKey = "accessory.storeddevices";

        protected static readonly ILogger Logger = LogProvider.LogManager.GetLogger<AccessoryManager>();
        private readonly IPersistenceManager _persistenceManager;

        public event EventHandler<IAccessoryDevice> DeviceAdded;
        public event EventHandler<Guid> DeviceDeleted;
        public event EventHandler<IAccessoryDevice> DeviceRenamed;

        public AccessoryManager(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager;
        }

        /// <summary>
        /// A missing or empty setting, or JSON that fails to parse, yields an empty list. On a
        /// parse failure the error is logged, and the next write replaces the unreadable value.
        /// </summary>
        public List<IAccessoryDevice> StoredDevices()
        {
            var jsn = _persistenceManager.GetUserSettingAsString(StoredDevicesPersistenceKey);
            var devices = new List<AccessoryDevice>();
            if (!string.IsNullOrEmpty(jsn))
            {
                try
                {
                    devices = JsonConvert.DeserializeObject<List<AccessoryDevice>>(jsn);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "StoredDevices");
                }
            }

            return new List<IAccessoryDevice>(devices);
        }

        public List<IAccessoryDevice> KnownStoredDevices()
        {
            return StoredDevices().Where(x => x.IsKnown).ToList();
        }

        /// <summary>
        /// SingleOrDefault throws if two stored entries share a UUID. AddCachedDevice removes any
        /// entry with the same UUID before appending, which keeps UUIDs unique.
        /// </summary>
        public IAccessoryDevice GetDevice(Guid deviceUUID) =>
            StoredDevices().SingleOrDefault(x => x.UUID.Equals(deviceUUID));

        public void AddDevice(IAccessoryDevice device)
        {
            AddCachedDevice(device, true);
        }

        public void UpdateDevice(IAccessoryDevice device)
        {
            UpdateCachedDevice(device);
        }

        public void DeleteDevice(Guid deviceUUID, bool isDemoDevice = false)
        {
            // The demo flag only decides whether deletion happens. Once one entry matches both
            // UUID and flag, every entry with that UUID is removed.
            if (StoredDevices().FindAll(d => (d.UUID == deviceUUID) && (d.IsDemoDevice == isDemoDevice)).Any())
            {
                DeleteCachedDevice(deviceUUID, true);
            }
        }

        internal void AddCachedDevice(IAccessoryDevice device, bool notify)
        {
            if (device == null)
            {
                return;
            }

            // Deleting first turns an add for an existing UUID into a replacement, with the new
            // copy moved to the end of the list. No DeviceDeleted event is raised for it.
            DeleteCachedDevice(device.UUID, false);

            var devices = StoredDevices();

            devices.Add(device);

            var jsn = JsonConvert.SerializeObject(devices, Formatting.Indented);
            Logger.Trace("AddCachedDevice, JSON:\n{0}", jsn);

            _persistenceManager.SetUserSetting(StoredDevicesPersistenceKey, jsn);

            if (notify)
            {
                DeviceAdded?.Invoke(this, device);                
            }
        }

        private void DeleteCachedDevice(Guid deviceUUID, bool notify)
        {
            var newList = StoredDevices();

            newList.RemoveAll(x => x.UUID.Equals(deviceUUID));

            var jsn = JsonConvert.SerializeObject(newList);

            _persistenceManager.SetUserSetting(StoredDevicesPersistenceKey, jsn);

            if (notify)
            {
                DeviceDeleted?.Invoke(this, deviceUUID);
            }
        }

        private void UpdateCachedDevice(IAccessoryDevice device)
        {
            if (!IsCached(device))
            {
                return;
            }
            // The name is compared with the stored copy before that copy is replaced, because
            // afterwards both sides would be equal. A null name on both sides counts as unchanged.
            var nameChanged = !HasSameName(GetDevice(device.UUID), device);

            DeleteCachedDevice(device.UUID, false);
            AddCachedDevice(device, false);

            if (nameChanged)
            {
                Logger.Trace("OnDeviceRenamed: {0}", device.Name);
                DeviceRenamed?.Invoke(this, device);                     
            }
        }

        private bool IsCached(IAccessoryDevice device)
        {
            return StoredDevices().Where(x => x.UUID.Equals(device.UUID)).SingleOrDefault() != null;
        }

        private bool HasSameName(IAccessoryDevice device1, IAccessoryDevice device2) =>
            device1?.Name == device2?.Name;

    }
}
