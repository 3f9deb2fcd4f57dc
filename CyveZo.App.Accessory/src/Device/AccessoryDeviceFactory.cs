/*
 * Maps an advertised accessory type to its concrete device class. Both overloads switch on the
 * advertisement package's AccessoryType and fall back to Unknown when the package is null. One
 * builds a device from cached fields, as the JSON converter does, and the other builds it from a
 * live BLE device and its owning manager. A new accessory type needs a case in both switches.
 */
using System;
using System.Collections.Generic;
using CyveZo.App.Accessory.Enums;
using CyveZo.App.Accessory.Managers;
using CyveZo.App.Accessory.Scanning;
using BLE;

namespace CyveZo.App.Accessory.Device
{
    public static class AccessoryDeviceFactory
    {
        /// <summary>
        /// Restores a device from persisted data. Being internal, it can be called only from within
        /// this assembly.
        /// </summary>
        internal static IAccessoryDevice CreateAccessoryDevice(string name, Guid uuid,
            byte[] configurationCache, AccessoryAdvertisementPackage advertisementPackage,
            List<byte[]> bondingListCache, bool isDemoDevice = false)
        {
            var accessoryType = advertisementPackage?.AccessoryType ?? AccessoryType.Unknown;
            IAccessoryDevice accessoryDevice;
            switch (accessoryType)
            {
                case AccessoryType.Unknown:
                    accessoryDevice = new UnknownAccessory(name, uuid, configurationCache, advertisementPackage, bondingListCache, isDemoDevice);
                    break;
                case AccessoryType.MultiMic:
                    accessoryDevice = new MultiMic(name, uuid, configurationCache, advertisementPackage, bondingListCache, isDemoDevice);
                    break;
                case AccessoryType.TvStreamer3:
                    accessoryDevice = new TvStreamer3(name, uuid, configurationCache, advertisementPackage, bondingListCache, isDemoDevice);
                    break;
                // Any value without a case, such as AccessoryType.None, throws
                // NotImplementedException with the message text "accessoryType".
                default:
                    throw new NotImplementedException(nameof(accessoryType));
            }

            return accessoryDevice;
        }

        /// <summary>
        /// Creates a device for a discovered BLE peripheral, tied to the manager passed as owner.
        /// </summary>
        public static IAccessoryDevice CreateAccessoryDevice(IAccessoryManager owner, IBLEDevice bleDevice, AccessoryAdvertisementPackage advertisementPackage, bool isDemoDevice = false)
        {
            var accessoryType = advertisementPackage?.AccessoryType ?? AccessoryType.Unknown;
            IAccessoryDevice accessoryDevice;
            switch (accessoryType)
            {
                case AccessoryType.Unknown:
                    accessoryDevice = new UnknownAccessory(owner, bleDevice, advertisementPackage, isDemoDevice);
                    break;
                case AccessoryType.MultiMic:
                    accessoryDevice = new MultiMic(owner, bleDevice, advertisementPackage, isDemoDevice);
                    break;
                case AccessoryType.TvStreamer3:
                    accessoryDevice = new TvStreamer3(owner, bleDevice, advertisementPackage, isDemoDevice);
                    break;
                default:
                    throw new NotImplementedException(nameof(accessoryType));
            }

            return accessoryDevice;
        }
    }
}
