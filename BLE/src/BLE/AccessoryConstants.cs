/*
 * Holds the Bluetooth identifiers and scan timing values that the rest of the program shares.
 * 16-bit service ids are expanded into full GUIDs with the Bluetooth base UUID in two ways: the
 * normal spelling and a byte-swapped spelling built for Android. The scan list holds both
 * spellings, so either one matches. The list properties build a new list on each access, so a
 * caller may change the returned list without affecting anyone else.
 */
using System;
using System.Collections.Generic;

namespace BLE
{
    public class AccessoryConstants
    {
        public const ushort GNAcServiceUuid = 0xFD20;
        public const ushort BroadcastAudioAnnouncementServiceUuid = 0x1852;

        public static Guid GNAcService
        {
            get
            { 
                ushort id = GNAcServiceUuid;
                // ToString("X4") always yields four uppercase hex digits, so 0xFD20 becomes
                // "FD20", which the helpers below splice into the base UUID.
                return ShortUuidToLongUuid(id.ToString("X4"));
            }
        }

        public static Guid GNAcServiceAndroid
        {
            get 
            {
                ushort id = GNAcServiceUuid;
                return AndroidShortUuidToLongUuid(id.ToString("X4"));
            }
        }

        public static Guid BroadcastAudioAnnouncementService
        {
            get
            { 
                ushort id = BroadcastAudioAnnouncementServiceUuid;
                return ShortUuidToLongUuid(id.ToString("X4"));
            }
        }

        public static Guid BroadcastAudioAnnouncementServiceAndroid
        {
            get 
            {
                ushort id = BroadcastAudioAnnouncementServiceUuid;
                return AndroidShortUuidToLongUuid(id.ToString("X4"));
            }
        }

        public static List<Guid> ServiceUUIDs => new List<Guid> { GNAcService };
        /// <summary>
        /// Holds both byte orders of the same short id; the Android form of 0xFD20 is
        /// 000020FD-0000-1000-8000-00805F9B34FB.
        /// </summary>
        public static List<Guid> ScanServiceUUIDs => new List<Guid> { GNAcService, GNAcServiceAndroid };
 
        /// <summary>
        /// Same value as GNAcService; Guid comparison ignores the case of the hex letters.
        /// </summary>
        public static Guid StreamerService => new Guid("0000fd20-0000-1000-8000-00805f9b34fb");
        public static Guid ControlPointCharacteristic => new Guid("E0262760-08C2-11E1-9073-0E8AC72EA010");
        public static Guid StatusCharacteristic => new Guid("E0262760-08C2-11E1-9073-0E8AC72EA011");

        public static Guid FwuStatusEP => new Guid("E0262760-08C2-11E1-9073-0E8AC72EA110");
        public static Guid FwuCert =>  new Guid("E0262760-08C2-11E1-9073-0E8AC72EA111");
        public static Guid FwuImageData => new Guid("E0262760-08C2-11E1-9073-0E8AC72EA112");
        public static Guid FwuPSM => new Guid("E0262760-08C2-11E1-9073-0E8AC72EA113");
        public static Guid DeviceInformation = new Guid("0000180A-0000-1000-8000-00805f9b34fb");

        public static TimeSpan ScanCleanupInterval = TimeSpan.FromSeconds(10.0);
        public static TimeSpan ScanItemExpirationTime = TimeSpan.FromSeconds(20.0);
        public static TimeSpan ScanItemInitialCacheUpdateInterval = TimeSpan.FromSeconds(2.0);
        public static TimeSpan ScanItemCacheUpdateInterval = TimeSpan.FromSeconds(30.0);

        public enum PairingReservationState
        {
            AccessNotExclusive = 0,
            GrantedExclusiveAccess = 1,
            ExclusiveAccessRevoked = 2
        }

        public static Guid PairingReservationCharacteristic => new Guid("E0262760-08C2-11E1-9073-0E8AC72EA210");

        private static Guid ShortUuidToLongUuid(string shortUuid)
        {
            return new Guid("0000" + shortUuid + "-0000-1000-8000-00805F9B34FB");
        }

        private static Guid AndroidShortUuidToLongUuid(string shortUuid)
        {
            // Swaps the two bytes of the short id: "FD20" gives "20" followed by "FD", producing
            // 000020FD-0000-1000-8000-00805F9B34FB.
            return new Guid("0000" + shortUuid.Substring(2, 2) + shortUuid.Substring(0, 2) + "-0000-1000-8000-00805F9B34FB");
        }
    }

}
