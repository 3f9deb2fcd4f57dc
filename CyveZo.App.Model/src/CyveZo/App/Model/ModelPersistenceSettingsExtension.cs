using BLE;
using BLE.HI.GN;
using System;
using System.Linq;

namespace Model
{
    /// <summary>
    /// Typed accessors over IPersistenceManager user settings; every value lives under a fixed
    /// string key, so renaming a key loses values already stored.
    /// </summary>
    public static class ModelPersistenceSettingsExtension
    {
        private const string LockedInInstrumentsStatus = "users.locked.in.instruments";
        private const string BimodalLockedInKey = "users.bimodal.locked.in";
        private const string ModelVersionKey = "users.model.version";

        // UUIDs: hardcoded big constant UUIDs for demo-mode (any UUID starts from 1234...)
        public const string LeftHIDemoModeUUID = "12345678-1234-1234-1234-000000000000";
        /// <summary>
        /// Fixed UUIDs used for the demo-mode left and right instruments.
        /// </summary>
        public const string RightHIDemoModeUUID = "12345678-1234-1234-1234-111111111111";

        private const string LockedInHILeftKey = "model.locked.in.hi.left";
        private const string LockedInHIRightKey = "model.locked.in.hi.right";
        private const string HearingInstrumentKeyPrefix = "model.hearinginstrument-";
        private const string HearingModelVersionKey = "model.hearing.model.version";

        /// <summary>
        /// Full size in bytes of each instrument's self-fitting map; reads pad up to this length.
        /// </summary>
        private const int InstrumentStorageLength = 512;

        private static string HearingInstrumentSettingName(string uuid)
        {
            return $"{HearingInstrumentKeyPrefix}{uuid}";
        }

        private static string EmptyToNull(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// Sets the hearing model version. Clears the settings of the locked in instruments if different,
        /// because the locked in instrument might not be work with the new version.
        /// </summary>
        public static void HearingModelVersion(this Persistence.IPersistenceManager persistenceManager, int hearingModelVersion)
        {
            if (persistenceManager.GetUserSettingAsInt(HearingModelVersionKey) != hearingModelVersion)
            {
                // Settings are cleared for whatever instruments are locked in now; the lock-in
                // UUIDs themselves are kept, and only the stored fitting settings go.
                persistenceManager.InstrumentSettings(persistenceManager.LockInLeftInstrument(), "");
                persistenceManager.InstrumentSettings(persistenceManager.LockInRightInstrument(), "");
                // The new version is stored only when it differs, so repeated calls with the same
                // version leave instrument settings untouched.
                persistenceManager.SetUserSetting(HearingModelVersionKey, hearingModelVersion);
            }
        }

        public static bool EntryFlowCompleted(this Persistence.IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsBool("settings.entry.flow.completed");
        }

        public static void EntryFlowCompleted(this Persistence.IPersistenceManager persistenceManager, bool completed)
        {
            persistenceManager.SetUserSetting("settings.entry.flow.completed", completed);
        }

        public static bool SuggestedAppRejected(this Persistence.IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsBool("settings.entry.flow.suggested.app.rejected");
        }

        public static void SuggestedAppRejected(this Persistence.IPersistenceManager persistenceManager, bool rejected)
        {
            persistenceManager.SetUserSetting("settings.entry.flow.suggested.app.rejected", rejected);
        }

        public static BimodalSide BimodalLockedIn(this Persistence.IPersistenceManager persistenceManager)
        {
            var rawValue = persistenceManager.GetUserSettingAsString(BimodalLockedInKey);
            // A missing or empty value reads as BimodalSide.None; any other stored text must be an
            // enum name or number, or Enum.Parse throws.
            return string.IsNullOrEmpty(rawValue) ? BimodalSide.None : (BimodalSide)Enum.Parse(typeof(BimodalSide), rawValue);
        }

        public static void BimodalLockedIn(this Persistence.IPersistenceManager persistenceManager, BimodalSide side)
        {
            // Stored as the enum name so BimodalLockedIn can parse it back.
            persistenceManager.SetUserSetting(BimodalLockedInKey, side.ToString());
        }

        /// <summary>
        /// The instrument locked in for the specified ear.
        /// </summary>
        public static string LockInLeftInstrument(this Persistence.IPersistenceManager persistenceManager)
        {
            // Empty strings are turned into null, so callers such as LockedInInstruments can test
            // for null alone.
            return EmptyToNull(persistenceManager.GetUserSettingAsString(LockedInHILeftKey));
        }

        /// <summary>
        /// The instrument locked in for the specified ear.
        /// </summary>
        public static void LockInLeftInstrument(this Persistence.IPersistenceManager persistenceManager, string value)
        {
            // Null or empty deletes the key instead of storing an empty value.
            if (string.IsNullOrEmpty(value))
                persistenceManager.DeleteUserSetting(LockedInHILeftKey);
            else
                persistenceManager.SetUserSetting(LockedInHILeftKey, value);
        }

        /// <summary>
        /// The instrument locked in for the specified ear.
        /// </summary>
        public static string LockInRightInstrument(this Persistence.IPersistenceManager persistenceManager)
        {
            return EmptyToNull(persistenceManager.GetUserSettingAsString(LockedInHIRightKey));
        }

        /// <summary>
        /// The instrument locked in for the specified ear.
        /// </summary>
        public static void LockInRightInstrument(this Persistence.IPersistenceManager persistenceManager, string value)
        {
            if (string.IsNullOrEmpty(value))
                persistenceManager.DeleteUserSetting(LockedInHIRightKey);
            else
                persistenceManager.SetUserSetting(LockedInHIRightKey, value);
        }

        /// <summary>
        /// The settings of the hearing instrument.
        /// </summary>
        public static string InstrumentSettings(this Persistence.IPersistenceManager persistenceManager, string uuid)
        {
            return EmptyToNull(persistenceManager.GetUserSettingAsString(HearingInstrumentSettingName(uuid)));
        }

        /// <summary>
        /// The settings of the hearing instrument.
        /// </summary>
        public static void InstrumentSettings(this Persistence.IPersistenceManager persistenceManager, string uuid, string value)
        {
            // Null or empty deletes the setting, which is how HearingModelVersion clears
            // instrument settings by passing "".
            if (string.IsNullOrEmpty(value))
                persistenceManager.DeleteUserSetting(HearingInstrumentSettingName(uuid));
            else
                persistenceManager.SetUserSetting(HearingInstrumentSettingName(uuid), value);
        }

        /// <summary>
        /// Removes the bonding information and clears the locked in instruments.
        /// </summary>
        public static void ClearLockInInstruments(this Persistence.IPersistenceManager persistenceManager)
        {
            // The bond keys are built from the locked-in UUIDs, so they must be deleted before the
            // lock-ins are cleared below; afterwards the UUIDs could no longer be read.
            persistenceManager.DeleteUserSetting($"bind.{LockInLeftInstrument(persistenceManager)}");
            persistenceManager.DeleteUserSetting($"bind.{LockInRightInstrument(persistenceManager)}");

            persistenceManager.LockInLeftInstrument(null);
            persistenceManager.LockInRightInstrument(null);

            // The status is written as false explicitly rather than deleted, so readers see a
            // stored "no" instead of a missing value.
            persistenceManager.SetUserSetting(LockedInInstrumentsStatus, false);
        }

        public static BLEBondState GetDeviceBondState(this Persistence.IPersistenceManager persistenceManager, IBLEDevice device)
        {
            var stringBondState = persistenceManager.GetUserSettingAsString($"bind.{device.UUID}");
            // A device with no stored entry counts as NoBonding; a stored text that is not a
            // BLEBondState name makes Enum.Parse throw.
            return string.IsNullOrEmpty(stringBondState)
                ? BLEBondState.NoBonding
                : (BLEBondState)Enum.Parse(typeof(BLEBondState), stringBondState);
        }

        public static void SetDeviceBondState(this Persistence.IPersistenceManager persistenceManager, BLEBondState bondedState, Guid uuid)
        {
            // The key is "bind." plus the Guid text, the same pattern that ClearLockInInstruments
            // deletes for the locked-in UUIDs.
            persistenceManager.SetUserSetting($"bind.{uuid}", bondedState.ToString());
        }

        public static bool AnyLockedInInstruments(this Persistence.IPersistenceManager persistenceManager)
        {
            return !string.IsNullOrEmpty(LockInLeftInstrument(persistenceManager)) ||
                !string.IsNullOrEmpty(LockInRightInstrument(persistenceManager));
        }

        /// <summary>
        /// Returns 0, 1 or 2: one for each ear that has a locked-in instrument.
        /// </summary>
        public static int LockedInInstruments(this Persistence.IPersistenceManager persistenceManager)
        {
            var left = LockInLeftInstrument(persistenceManager) != null;
            var right = LockInRightInstrument(persistenceManager) != null;

            if (left)
            {
                return right ? 2 : 1;
            }

            return right ? 1 : 0;
        }

        public static bool UsesLockedInInstrument(this Persistence.IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsBool(LockedInInstrumentsStatus);
        }

        public static void UsesLockedInInstrument(this Persistence.IPersistenceManager persistenceManager, bool usesLockedIn)
        {
            // Clear any locked in instruments if 'NO' is selected.
            if (!usesLockedIn)
                persistenceManager.ClearLockInInstruments();
            else
                persistenceManager.SetUserSetting(LockedInInstrumentsStatus, usesLockedIn);
        }

        public static void ModelVersion(this Persistence.IPersistenceManager persistenceManager, int version)
        {
            persistenceManager.SetUserSetting(ModelVersionKey, version);
        }

        public static int ModelVersion(this Persistence.IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsInt(ModelVersionKey);
        }

        /// <summary>
        /// Returns the full self fitting storage.
        /// </summary>
        private static byte[] GetInstrumentStorageFull(this Persistence.IPersistenceManager persistenceManager, IHearingInstrument instrument)
        {
            // The storage key is the UUID followed by ".storage", separate from the
            // "model.hearinginstrument-" settings key of the same instrument.
            string stringData = persistenceManager.GetUserSettingAsString(instrument.UUID + ".storage");

            // If none was set, generate a new one with zero'ed content
            if (string.IsNullOrEmpty(stringData))
                return new byte[InstrumentStorageLength];

            // The setting is stored Base64 encoded, so convert it back
            var allData = Convert.FromBase64String(stringData);

            // In case a too small map is supplied, extend it to the wanted length
            if (allData.Length < InstrumentStorageLength)
                allData = allData.Concat(new byte[InstrumentStorageLength - allData.Length]).ToArray();

            return allData;
        }

        /// <summary>
        /// Gets the (part of the) stored self fitting map.
        /// </summary>
        /// <param name="offset">The position in the full map to start reading.</param>
        /// <returns>The part of the map that was asked for.</returns>
        public static byte[] GetInstrumentStorage(this Persistence.IPersistenceManager persistenceManager, IHearingInstrument instrument, int offset)
        {
            GNSelfFittingStorage.ValidateOffsetArgument(offset);

            // Get the entire stored self fitting storage
            var allData = persistenceManager.GetInstrumentStorageFull(instrument);

            // The max length of the read is one bucket
            var length = Math.Min(GNSelfFittingStorage.BucketLength, allData.Length - offset);

            var theData = new byte[length];

            // Extract the wanted bucket data
            Array.Copy(allData, offset, theData, 0, length);

            return theData;
        }

        /// <summary>
        /// Sets (part of the) stored self fitting map.
        /// </summary>
        /// <param name="offset">The position in the full map to start writing at.</param>
        public static void SetInstrumentStorage(this Persistence.IPersistenceManager persistenceManager, IHearingInstrument instrument, int offset, byte[] data)
        {
            GNSelfFittingStorage.ValidateSetArguments(offset, data);

            // Get the entire stored self fitting storage
            var storageToken = persistenceManager.GetInstrumentStorageFull(instrument);

            // Put the data into the right position in the stored map
            Array.Copy(data, 0, storageToken, offset, data.Length);

            // The setting needs to be stored Base64 encoded
            persistenceManager.SetUserSetting(instrument.UUID + ".storage", Convert.ToBase64String(storageToken));
        }
    }
}
