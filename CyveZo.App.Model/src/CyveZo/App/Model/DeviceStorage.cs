/*
 * Keeps trusted bond information for BLE devices in a dictionary keyed by device UUID and mirrors
 * it as JSON in the user setting "ble.device.storage". A lazily created single instance loads that
 * setting once in its constructor, waiting synchronously for the persistence manager from
 * Common.Singleton. Every save or clear that changes something rewrites the whole dictionary and
 * flushes user settings at once, so the stored setting matches memory after each write. Reads only
 * consult the in-memory dictionary.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Persistence;
using BLE;
using BLE.HI;
using Common;
using Common.Logging;

namespace Model
{
    // Note that this class is currently not threadsafe
    public class DeviceStorage
    {
        static readonly ILogger logger = Common.Logging.LogProvider.LogManager.GetLogger<DeviceStorage>();

        /// <summary>
        /// Shared instance; DestroyInstance resets it so the next GetInstance reloads from
        /// persistence.
        /// </summary>
        private static DeviceStorage instance;
        private IPersistenceManager persistenceManager;
        /// <summary>
        /// Keyed by device UUID; never null once the constructor has finished.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Guid, TrustedBondInformation> deviceStorage;

        #region Instance handling
        /// <summary>
        /// Drops the cached instance only; the persisted setting is untouched and is read again by
        /// the next GetInstance.
        /// </summary>
        public static void DestroyInstance()
        {
            instance = null;
        }

        /// <summary>
        /// Creates the instance on the first call; that call blocks while the constructor waits for
        /// the persistence manager.
        /// </summary>
        public static DeviceStorage GetInstance()
        {
            if (instance == null)
            {
                instance = new DeviceStorage();
            }

            return instance;
        }
        #endregion

        #region Constructor
        private DeviceStorage()
        {
            logger.Trace("DeviceStorage Constructor");
            Task<IPersistenceManager> persistenceManagerTask = Common.Singleton.Get<IPersistenceManager>();
            // Blocks the calling thread until the persistence manager is available, since a
            // constructor cannot await.
            persistenceManagerTask.Wait();
            persistenceManager = persistenceManagerTask.Result;
            string deviceStorageJSON = persistenceManager.GetUserSettingAsString("ble.device.storage");
            // An empty setting is what SaveDeviceStorage writes for an empty dictionary, so
            // deserialization is skipped and an empty dictionary is created below.
            if (deviceStorageJSON != "")
            {
                try
                {
                    deviceStorage = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<Guid, TrustedBondInformation>>(deviceStorageJSON);
                }
                catch
                {
                    // to avoid subsequent deserialization problems, lets initialize storage from scratch
                    persistenceManager.SetUserSetting("ble.device.storage", "");
                    // Flushing at once means the next start reads an empty setting instead of the
                    // text that failed to parse.
                    persistenceManager.FlushUserSettings();
                }
            }

            // If not retrieved from DB, make it empty
            if (deviceStorage == null)
            {
                // Also covers the JSON text "null", which deserializes to a null dictionary.
                deviceStorage = new System.Collections.Generic.Dictionary<Guid, TrustedBondInformation>();
            }
        }
        #endregion

        #region Get functions
        /// <summary>
        /// Returns null rather than throwing when the UUID has no entry.
        /// </summary>
        private TrustedBondInformation? InternalGetTrustedBondInformation(Guid uuid)
        {
            if (deviceStorage.TryGetValue(uuid, out TrustedBondInformation result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        public TrustedBondInformation? GetTrustedBondInformation(Guid uuid)
        {
            logger.Trace("DeviceStorage GetTrustedBondInformation UUID: {0}", uuid);

            return InternalGetTrustedBondInformation(uuid);
        }

        /// <summary>
        /// Looks up by UUID only; the name is read just for tracing, so a null device throws when
        /// its Name is read.
        /// </summary>
        public TrustedBondInformation? GetTrustedBondInformation(IBLEDevice device)
        {
            logger.Trace("DeviceStorage GetTrustedBondInformation Device: Name: {0} UUID: {1}", device.Name, device.UUID);

            return InternalGetTrustedBondInformation(device.UUID);
        }
        #endregion

        #region Save functions
        /// <summary>
        /// Writes the whole dictionary, not just the changed entry. An empty dictionary is stored
        /// as an empty string, which the constructor reads back as nothing stored.
        /// </summary>
        private void SaveDeviceStorage()
        {
            var serializedDevicesJsonString = deviceStorage.Count == 0 ? "" : JsonConvert.SerializeObject(deviceStorage);
            persistenceManager.SetUserSetting("ble.device.storage", serializedDevicesJsonString);
            persistenceManager.FlushUserSettings();
        }

        public void SaveTrustedBondInformation(IBLEDevice device, TrustedBondInformation trustedBondInformation)
        {
            logger.Trace("DeviceStorage SaveTrustedBondInformation Device: Name: {0} UUID: {1}", device.Name, device.UUID);

            SaveTrustedBondInformation(device.UUID, trustedBondInformation);
        }

        /// <summary>
        /// Replaces any entry for the same UUID, so only the latest information is kept, and
        /// persists on every call even when the value is unchanged.
        /// </summary>
        private void SaveTrustedBondInformation(Guid deviceID, TrustedBondInformation trustedBondInformation)
        {
            logger.Trace("DeviceStorage SaveTrustedBondInformation Device: UUID: {0}", deviceID);


            // Removing first lets the Add below succeed for a known UUID; Add alone throws on a
            // duplicate key.
            if (deviceStorage.ContainsKey(deviceID))
            {
                deviceStorage.Remove(deviceID);
            }

            deviceStorage.Add(deviceID, trustedBondInformation);
            SaveDeviceStorage();
        }
        #endregion

        #region Clear functions
        /// <summary>
        /// Persists only when an entry was removed; an unknown UUID changes nothing and writes
        /// nothing.
        /// </summary>
        public void ClearTrustedBondInformation(Guid uuid)
        {
            logger.Trace("DeviceStorage ClearTrustedBondInformation Device: UUID: {0}", uuid);

            if (deviceStorage.ContainsKey(uuid))
            {
                deviceStorage.Remove(uuid);
                SaveDeviceStorage();
            }
        }

        /// <summary>
        /// Same as the UUID overload, keyed by device.UUID.
        /// </summary>
        public void ClearTrustedBondInformation(IBLEDevice device)
        {
            logger.Trace("DeviceStorage ClearTrustedBondInformation Device: Name: {0} UUID: {1}", device.Name, device.UUID);

            if (deviceStorage.ContainsKey(device.UUID))
            {
                deviceStorage.Remove(device.UUID);
                SaveDeviceStorage();
            }
        }

        /// <summary>
        /// Removes all entries and stores an empty setting; nothing is written when the dictionary
        /// is already empty.
        /// </summary>
        public void ClearTrustedBondInformation()
        {
            if (deviceStorage.Count > 0)
            {
                deviceStorage.Clear();
                SaveDeviceStorage();
            }
        }
        #endregion
    }
}
