/*
 * Base for pairing providers that bonds both instruments of a scanned pair and records each
 * resulting bond state through a shared persistence manager. CreateBondAsync does nothing unless
 * either side is random-resolvable or P4P5; it bonds left, then right. For an LE Audio capable
 * right instrument on a supporting phone, it first waits for the OS to bond that instrument and
 * bonds it directly only if that does not happen. Subclasses report pairing changes through
 * OnPairingChangedEvent.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;
using BLE;
using Model.Managers.Scanning;
using Persistence;

namespace Model.PairingProvider
{
    public abstract class BasePairingProvider : IPairingProvider
    {
        private readonly static ILogger Logger = LogProvider.LogManager.GetLogger<BasePairingProvider>();
        /// <summary>
        /// Static so the static BondDeviceAsync can use it; each constructor call replaces it for
        /// every instance.
        /// </summary>
        private static IPersistenceManager _persistenceManager;

        /// <inheritdoc />
        public event EventHandler OnPairingChanged;

        protected BasePairingProvider(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
        }

        /// <inheritdoc />
        public virtual PairingConfiguration Configuration => PairingConfiguration.None;

        protected void OnPairingChangedEvent()
        {
            this.OnPairingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public async Task CreateBondAsync(BleScanPair bleScanPair, bool isMobileDeviceSupportingLeAudioStreaming)
        {
            if (!IsBondingRequired(bleScanPair))
            {
                return;
            }

            var waitForLeftBonding = false;
            if (bleScanPair.LeftHearingInstrument?.Device != null)
            {
                waitForLeftBonding = await BondDeviceAsync(bleScanPair.LeftHearingInstrument.Device);
            }

            if (bleScanPair.RightHearingInstrument?.Device != null)
            {
                // The delay is added only for a binaural pair whose left instrument was newly
                // bonded; an already bonded left returns false and skips it.
                if (bleScanPair.Configuration == HearingSystemConfiguration.Binaural && waitForLeftBonding)
                {
                    await Task.Delay(GNConstants.BondingDelay);
                }

                // On the LE Audio path the right instrument is expected to be bonded by the OS
                // along with the left; explicit bonding is the fallback when that does not happen
                // in time.
                if (bleScanPair.RightHearingInstrument.IsLeAudioCapable && isMobileDeviceSupportingLeAudioStreaming)
                {
                    var rightBondingCompleted = await WaitForOsToCompleteBonding(bleScanPair.RightHearingInstrument?.Device);
                    if (!rightBondingCompleted)
                    {
                        await BondDeviceAsync(bleScanPair.RightHearingInstrument?.Device);
                    }
                }
                else
                {
                    await BondDeviceAsync(bleScanPair.RightHearingInstrument.Device);
                }
            }
        }

        private static bool IsBondingRequired(BleScanPair bleScanPair)
        {
            return bleScanPair.LeftHearingInstrument.IsRandomResolvable
                   || bleScanPair.RightHearingInstrument.IsRandomResolvable
                   || bleScanPair.LeftHearingInstrument.IsP4P5
                   || bleScanPair.RightHearingInstrument.IsP4P5;
        }

        /// <summary>
        /// Returns true when a new bond was created and false when the device was already bonded; a
        /// failed bond throws BondingFailedException. Both paths record the state in persistence.
        /// </summary>
        private static async Task<bool> BondDeviceAsync(IBLEDevice device)
        {
            // An already bonded device is not bonded again; any result other than Bonded from
            // CreateBond throws, so nothing is persisted for a failed attempt.
            if (device.BondedState != BLEBondState.Bonded)
            {
                var bondState = await device.CreateBond();
                if (bondState != BLEBondState.Bonded)
                {
                    throw new BondingFailedException();
                }

                _persistenceManager.SetDeviceBondState(bondState, device.UUID);
                Logger.Trace($"{device.UUID} bonding completed");

                return true;
            }

            _persistenceManager.SetDeviceBondState(device.BondedState, device.UUID);
            Logger.Trace($"{device.UUID} bonding completed");

            return false;
        }

        private static async Task<bool> WaitForOsToCompleteBonding(IBLEDevice device)
        {
            Logger.Trace($"Hi UUID: {device.UUID} waiting for OS to complete bonding with other partner Hi");

            // Polls up to six times, waiting BondingDelay before each check, so the wait is at
            // most six delays; an already bonded device returns true with no wait.
            var totalDelayed = 0;
            while (device.BondedState != BLEBondState.Bonded)
            {
                totalDelayed++;
                await Task.Delay(GNConstants.BondingDelay);
                Logger.Trace($"Hi UUID: {device.UUID}, current state of HI is {device.BondedState}");
                if (totalDelayed >= 6)
                {
                    break;
                }
            }

            if (device.BondedState == BLEBondState.Bonded)
            {
                Logger.Trace($"Hi UUID: {device.UUID}, OS did automatically bond Hi");

                return true;
            }

            Logger.Trace($"Hi UUID: {device.UUID}, OS did NOT automatically bond Hi");

            return false;
        }
    }
}
