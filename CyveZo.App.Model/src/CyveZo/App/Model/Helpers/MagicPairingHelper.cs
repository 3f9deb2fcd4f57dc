/*
 * Checks and removes bonding between an accessory and the hearing instruments of a hearing system.
 * An instrument counts as bonded when one of its stream sources holds the accessory's advertised
 * serial number. The accessory counts as bonded when it reports the instrument's Bluetooth
 * address, either live or from its cache. The live and cached checks walk the paired instruments
 * and stop at the first failure. Removal walks every instrument and stops at the first failed
 * removal.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.App.Accessory.Device;
using Common.Extensions;
using Common.Logging;

namespace Model.Helpers
{
    public class MagicPairingHelper
    {
        protected static readonly ILogger Logger = LogProvider.LogManager.GetLogger<MagicPairingHelper>();

        /// <summary>
        /// Length of a Bluetooth device address. Each instrument's address bytes are cut to this
        /// length before being sent to the accessory or looked up in its cache.
        /// </summary>
        private const int BluetoothAddressByteLength = 6;

        /// <summary>
        /// Requires the whole hearing system to be connected before touching any instrument, so a
        /// partly connected system is left unchanged and the result is false.
        /// </summary>
        public static async Task<bool> RemoveBondedStreamerOnHearingInstruments(IHearingModel hearingModel, IAccessoryDevice device)
        {
            if (!hearingModel.CurrentHearingSystem.HearingSystemFullyConnected())
            {
                Logger.Warn("Remove Accessory: The HI system is not fully connected");
                return false;
            }

            var errorsFound = false; // Set to true if errors found while removing

            foreach (var hearingInstrument in hearingModel.CurrentHearingSystem.HearingInstruments)
            {
                // These checks depend only on the device. With a missing package or serial number
                // every instrument is skipped, and the method still returns true.
                if (device.AdvertisementPackage == null)
                {
                    Logger.Warn("Remove Accessory: Device has null AdvertisementPackage - thus skipping RemoveBondedStreamerOnHearingInstruments...");
                    continue;
                }

                if (device.AdvertisementPackage.Serialnumber == null)
                {
                    Logger.Warn("Remove Accessory: Device AdvertisementPackage has null SerialNumber - thus skipping RemoveBondedStreamerOnHearingInstruments...");
                    continue;
                }

                // Finds the slot bonded to this accessory by comparing serial number bytes. An
                // instrument with no matching source, or with null StreamSources, is skipped and
                // does not count as an error.
                var streamSourceToRemove = hearingInstrument.StreamSources?.FirstOrDefault(ss => ss?.BondedSerialNumber != null && ss.BondedSerialNumber.SequenceEqual(device.AdvertisementPackage.Serialnumber));
                if (streamSourceToRemove == null)
                {
                    Logger.Debug("Remove Accessory: {0} HI has no stream source with serial number {1}", hearingInstrument.Side, BitConverter.ToString(device.AdvertisementPackage.Serialnumber));
                    continue;
                }

                // If the instrument is streaming from the slot being removed, streaming is stopped
                // first and a half-second pause follows before the removal request.
                if (hearingInstrument.CurrentStreamSourceSlotIndex == streamSourceToRemove.ProgramSlot)
                {
                    await hearingInstrument.StopStream();
                    Logger.Trace($"Remove Accessory: {hearingInstrument.Side} HI stopped streaming from stream source {streamSourceToRemove.ProgramSlot} (that is about to be removed)");
                    await Task.Delay(500);
                }

                if (!await hearingInstrument.RemoveBondedStreamer(streamSourceToRemove))
                {
                    errorsFound = true;
                    Logger.Warn("Remove Accessory: Failed to remove bonded streamer on {0} HI with bluetooth address {1}", hearingInstrument.Side, BitConverter.ToString(streamSourceToRemove.BluetoothAddress));
                    // Stops at the first failed removal, so instruments later in the list keep
                    // their bond and the result is false.
                    break;
                }

                Logger.Debug("Remove Accessory: Successfully removed bonded streamer on {0} HI with bluetooth address {1}", hearingInstrument.Side, BitConverter.ToString(streamSourceToRemove.BluetoothAddress));
            }

            return !errorsFound;
        }

        /// <summary>
        /// Returns ok as false only when the call to the accessory fails. Bonded is true only when
        /// every paired instrument passes both directions of the check. With no paired instruments
        /// the loop never runs and the result is ok true, bonded false.
        /// </summary>
        public static async Task<(bool ok, bool bonded)> IsAccessoryMagicPaired(IAccessoryDevice accessoryDevice, IHearingSystem hearingSystem)
        {
            var ok = true; // OK to continue
            var isMagicPaired = false;

            Logger.Trace("Starting to check Magic Pairing");

            foreach (var hearingInstrument in hearingSystem.GetPairedHearingInstruments())
            {
                isMagicPaired = false; // Assume we are not magic paired on any HI

                // Magic pairing for accessories
                if (!IsHearingInstrumentBondedWithAccessory(accessoryDevice, hearingInstrument))
                {
                    Logger.Warn($"Magic Pairing result: HI ({hearingInstrument.Side}) is not bonded with ACC");
                    // A failure on the instrument side still returns ok as true with bonded false,
                    // so the caller can tell a missing bond apart from a failed call.
                    return (ok, isMagicPaired); // Error - Hearing Instrument is not bonded with the accessory device. It is possible the HI has no streaming sources.
                }

                var hiBluetoothAddress = hearingInstrument.Info.BluetoothAddress.ToBytes().Truncate(BluetoothAddressByteLength);

                (ok, isMagicPaired) = await accessoryDevice.IsDeviceBonded(hiBluetoothAddress);
                // A failed call to the accessory ends the loop, so the remaining instruments are
                // not checked.
                if (!ok)
                {
                    Logger.Error("Magic Pairing result: Call to accessory failed");
                    return (ok, isMagicPaired);
                }

                if (!isMagicPaired)
                {
                    Logger.Warn($"Magic Pairing result: ACC is not bonded with HI ({hearingInstrument.Side}, {BitConverter.ToString(hiBluetoothAddress)})");
                    return (ok, isMagicPaired);
                }

                Logger.Trace($"Magic Pairing exists between HI ({hearingInstrument.Side}, {BitConverter.ToString(hiBluetoothAddress)}) and ACC");
            }

            Logger.Info("Magic Pairing result: HI(s) and ACC are bonded");
            return (ok, isMagicPaired);
        }

        /// <summary>
        /// Only connected instruments are asked to refresh. The refresh calls are not awaited, so
        /// this returns without waiting for any stream sources to change.
        /// </summary>
        public static void TriggerUpdateStreamSources(IHearingSystem hearingSystem)
        {
            foreach (var hearingInstrument in hearingSystem.GetPairedHearingInstruments())
            {
                if (hearingInstrument.State != HearingInstrumentState.Connected) continue;

                // Launches an explicit (async) update to the Hearing Instrument's streaming sources
                Logger.Trace(hearingInstrument.Side + " Explicit updating streaming sources");
                hearingInstrument.UpdateStreamSources();
            }
        }

        /// <summary>
        /// Uses only stored data and makes no call to the accessory. A null or empty cache returns
        /// false at once. Otherwise each paired instrument must hold a source with the accessory's
        /// serial number and have its address among the cache keys. With no paired instruments and
        /// a non-empty cache, the result is true.
        /// </summary>
        public static bool IsAccessoryMagicPairedInCache(IAccessoryDevice accessoryDevice, IHearingSystem hearingSystem)
        {
            Logger.Trace("Starting to check cached Magic Pairing");

            // Check the accessory bonded devices cache
            var bondedDevicesCache = accessoryDevice.BondedDevicesCache;
            if (bondedDevicesCache == null || !bondedDevicesCache.Any())
            {
                Logger.Warn("Cached Magic Pairing result: No cached devices");
                return false; // No cached bonded devices
            }

            foreach (var hearingInstrument in hearingSystem.GetPairedHearingInstruments())
            {
                // Magic pairing for accessories
                if (!IsHearingInstrumentBondedWithAccessory(accessoryDevice, hearingInstrument))
                {
                    Logger.Warn($"Cached Magic Pairing result: HI ({hearingInstrument.Side}) is not bonded with ACC");
                    return false; // Error - Hearing Instrument is not bonded with the accessory device. It is possible the HI has no streaming sources.
                }

                // Check the BondedDevicesCache
                if (!IsAccessoryBondedWithHearingInstrument(hearingInstrument, bondedDevicesCache))
                {
                    Logger.Warn($"Cached Magic Pairing result: ACC is not bonded with HI ({hearingInstrument.Side})");
                    return false; // Accessory is not bonded with this Hearing Instrument
                }
            }

            Logger.Info("Cached Magic Pairing result: HI(s) and ACC are bonded");
            return true;
        }

        /// <summary>
        /// Returns false on a null accessory, advertisement package or serial number, and on null
        /// or empty stream sources. Otherwise it is true when any source's bonded serial number
        /// matches the accessory's byte for byte.
        /// </summary>
        private static bool IsHearingInstrumentBondedWithAccessory(IAccessoryDevice accessoryDevice, IHearingInstrument hearingInstrument)
        {
            if (accessoryDevice == null)
            {
                Logger.Error("Magic Pairing: Accessory is null");
                return false;
            }
            if (accessoryDevice.AdvertisementPackage == null)
            {
                Logger.Error("Magic Pairing: Accessory's advertisement package is null");
                return false;
            }
            if (accessoryDevice.AdvertisementPackage.Serialnumber == null)
            {
                Logger.Error("Magic Pairing: Accessory's serial number is null");
                return false;
            }
            if (hearingInstrument.StreamSources == null)
            {
                Logger.Error($"Magic Pairing: Stream sources is null on {hearingInstrument.Side} HI");
                return false;
            }
            if (!hearingInstrument.StreamSources.Any())
            {
                Logger.Error($"Magic Pairing: List of stream sources is empty on {hearingInstrument.Side} HI");
                return false;
            }
            var source = hearingInstrument.StreamSources.FirstOrDefault(ss => ss?.BondedSerialNumber != null && ss.BondedSerialNumber.SequenceEqual(accessoryDevice.AdvertisementPackage.Serialnumber));
            Logger.Trace($"Magic Pairing: Is HI bonded with ACC (serial number {BitConverter.ToString(accessoryDevice.AdvertisementPackage.Serialnumber)}) - {(source != null)}");
            return source != null;
        }

        private static bool IsAccessoryBondedWithHearingInstrument(IHearingInstrument hearingInstrument, System.Collections.Generic.Dictionary<byte[], string> bondedDevices)
        {
            var hiBluetoothAddress = hearingInstrument.Info.BluetoothAddress.ToBytes().Truncate(BluetoothAddressByteLength);
            var bonded = bondedDevices.ContainsKey(hiBluetoothAddress);
            Logger.Trace($"Magic Pairing: Is ACC bonded with HI (bluetooth address {BitConverter.ToString(hiBluetoothAddress)}) - {bonded}");
            return bonded;
        }
    }
}
