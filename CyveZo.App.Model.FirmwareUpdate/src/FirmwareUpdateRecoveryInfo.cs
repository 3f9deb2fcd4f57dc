/*
 * Keeps what is needed to resume an interrupted firmware update as one JSON string under a single
 * user-setting key. That covers the side, the instrument id, the bond information, the mode flags
 * and the starting firmware version. Set serializes and flushes. Get parses the string back, or
 * returns null when nothing or unreadable data is stored. Reset stores an empty string, so a later
 * Get returns null, and all three share a persistence manager fetched once and cached statically.
 */
using Common;
using Common.Logging;
using BLE.HI;
using Persistence;
using Newtonsoft.Json;
using System;

namespace Model
{
    public struct FirmwareUpdateRecoveryInfo
    {
        #region Logging

        private static readonly ILogger logger = Common.Logging.LogProvider.LogManager.GetLogger<FirmwareUpdateRecoveryInfo>();

        #endregion Logging
        private const string FirmwareUpdateRecoveryInfoKey = "firmware.update.recovery.info";
        private static IPersistenceManager persistenceManager;

        [JsonProperty]
        public HearingInstrumentSide Side { get; set; }

        [JsonProperty]
        public byte[] HIID { get; set; }

        [JsonProperty]
        public TrustedBondInformation TrustedBondInformation { get; set; }

        [JsonProperty]
        public bool IsInDFUMode { get; set; }

        [JsonProperty]
        public bool CriticalChangesMade { get; set; }

        [JsonProperty]
        public string InitialFirmwareVersion { get; set; }

        public FirmwareUpdateRecoveryInfo(HearingInstrumentSide side, byte[] hiid, TrustedBondInformation trustedBondInformation, bool isInDFUMode, bool criticalChangesMade, string initialFirmwareVersion = null)
        {
            Side = side;
            // The id is copied into a fresh array of HIIDLength bytes, so later changes to the
            // caller's array don't reach this value; null is accepted and leaves that array as
            // allocated, while any other length throws.
            HIID = new byte[HearingGlobals.HIIDLength];
            if (hiid != null)
            {
                if (hiid.Length != HearingGlobals.HIIDLength) { throw new System.ArgumentException("Length of HIID must be 20", hiid.Length.ToString()); }
                System.Buffer.BlockCopy(hiid, 0, HIID, 0, HearingGlobals.HIIDLength);
            }
            TrustedBondInformation = trustedBondInformation;
            IsInDFUMode = isInDFUMode;
            CriticalChangesMade = criticalChangesMade;
            InitialFirmwareVersion = initialFirmwareVersion;
        }

        private static string ByteArrayToString(byte[] ba)
        {
            if (ba == null)
            {
                return "";
            }

            // BitConverter joins bytes with hyphens, replaced here by colons, so { 0x0A, 0x1B }
            // prints as 0A:1B.
            return BitConverter.ToString(ba).Replace("-", ":");
        }

        public override string ToString()
        {
            return $"(Side={Side}, HIID=\"{ByteArrayToString(HIID)}\", TrustedBondInformation.SharedAppIndex={TrustedBondInformation.SharedAppIndex}, IsInDFUMode={IsInDFUMode}, CriticalChangesMade={CriticalChangesMade}, InitialFirmwareVersion={InitialFirmwareVersion})";
        }

        public static IPersistenceManager PersistenceManager
        {
            get
            {
                if (persistenceManager == null)
                {
                    // Blocks on the singleton lookup the first time and reuses the cached result
                    // afterwards.
                    var task = Singleton.Get<IPersistenceManager>();
                    task.Wait();
                    persistenceManager = task.Result;
                }

                return persistenceManager;
            }
        }

        public static void Reset()
        {
            logger.Trace("FirmwareUpdateRecoveryInfo Reset");
            PersistenceManager.SetUserSetting(FirmwareUpdateRecoveryInfoKey, "");
            PersistenceManager.FlushUserSettings();
        }

        public static FirmwareUpdateRecoveryInfo? Get()
        {
            var firmwareUpdateRecoveryInfoString = PersistenceManager.GetUserSettingAsString(FirmwareUpdateRecoveryInfoKey);

            if (string.IsNullOrEmpty(firmwareUpdateRecoveryInfoString))
            {
                return null;
            }

            // Unparsable stored JSON is logged and treated as no recovery info rather than thrown
            // to the caller.
            try
            {
                return JsonConvert.DeserializeObject<FirmwareUpdateRecoveryInfo>(firmwareUpdateRecoveryInfoString);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception while deserializing firmware update recovery info");
            }

            return null;
        }

        public static void Set(FirmwareUpdateRecoveryInfo firmwareUpdateRecoveryInfo)
        {
            logger.Trace("FirmwareUpdateRecoveryInfo Set FirmwareUpdateRecoveryInfo: {0}", firmwareUpdateRecoveryInfo);
            // Serialized with Json.NET into the string that Get later parses back into this
            // struct.
            var firmwareUpdateRecoveryInfoString = JsonConvert.SerializeObject(firmwareUpdateRecoveryInfo);
            PersistenceManager.SetUserSetting(FirmwareUpdateRecoveryInfoKey, firmwareUpdateRecoveryInfoString);
            PersistenceManager.FlushUserSettings();
        }
    }
}
