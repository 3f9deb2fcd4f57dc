/*
 * Bonds the hearing instruments from a scan pair and checks bond state for connected instruments.
 * CreateBond first checks whether the pair needs bonding at all, then bonds the left device before
 * the right one. For binaural pairs it waits GNConstants.BondingDelay between the two when the
 * left device was newly bonded. BondDevice persists each device's bond state by UUID through the
 * persistence manager and logs it. IsBondStateCorrect skips the hearing system entirely in demo
 * mode or when not running on Android.
 */
using BLE;
using Common.Logging;
using Model;
using Persistence;
using CyveZo.App.Core.Managers;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Model.Managers.BondingManager
{
    /// <summary>
    /// The BondingManager's role is to create a bond between the phone and the hearing instruments. 
    /// </summary>
    public class BondingManager : IBondingManager
    {
        private readonly IHearingModel _hearingModel;
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<BondingManager>();
        /// <summary>
        /// Static so that the static BondDevice can reach it. It is shared by every instance and
        /// replaced by each constructor call, so a BondingManager must be constructed before any
        /// bond is created.
        /// </summary>
        private static IPersistenceManager _persistenceManager;
        private readonly IHearingSystem _liveHearingSystem;

        public BondingManager(IHearingModel hearingModel, IPersistenceManager persistenceManager)
        {
            _hearingModel = hearingModel ?? throw new ArgumentNullException("hearingModel");
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException("persistenceManager");
            _liveHearingSystem = hearingModel.LiveHearingSystem;
        }

        /// <summary>
        /// All returns true for an empty sequence, so the result is also true when no instruments
        /// are connected.
        /// </summary>
        public bool IsBondStateCorrect()
        {
            if (_hearingModel.DemoMode == true || _hearingModel.RunningOnDroid == false)
                return true;
            return _liveHearingSystem.GetConnectedHearingInstruments().All(IsHIBondedStateCorrect);
        }

        private bool IsHIBondedStateCorrect(IHearingInstrument hi)
        {
            if (DoesHiPlatformDictateBondedConnection(hi.Info))
                return true;
            if (hi.State == HearingInstrumentState.Connected)
            {
                var bondState = hi.LLBondState;
                return true;
            }

            return true;
        }

        /// <summary>
        /// Order of checks matters: an info flagged both P4 and P5 returns true before the P6 test,
        /// P6 returns false, D1 returns true, and anything else falls through to true.
        /// </summary>
        private bool DoesHiPlatformDictateBondedConnection(HearingInstrumentInfo info)
        {
            if (info.IsP4 && info.IsP5)
                return true;
            if (info.IsP6)
                return false;
            if (info.IsD1)
                return true;
            // else P4
            return true;
        }

        /// <summary>
        /// If BondDevice throws BondingFailedException for the left device, the right device is
        /// never attempted.
        /// </summary>
        public async Task CreateBond(Managers.Scanning.BleScanPair bleScanPair)
        {
            if (IsBondingRequired(bleScanPair) == false)
                return;

            var leftBonded = false;

            if (bleScanPair.LeftHearingInstrument?.Device != null)
                leftBonded = await BondDevice(bleScanPair.LeftHearingInstrument.Device);

            if (bleScanPair.RightHearingInstrument?.Device != null)
            {
                // BondDevice returns false for a device that was already bonded, so the delay
                // applies only after a fresh left bond on a binaural pair.
                if (bleScanPair.Configuration == HearingSystemConfiguration.Binaural && leftBonded == true)
                    await Task.Delay(GNConstants.BondingDelay);

                var rightBonded = await BondDevice(bleScanPair.RightHearingInstrument.Device);
            }

            // all done
        }

        /// <summary>
        /// A missing side compares as null == true, which is false, so a pair with only one
        /// instrument is judged on that one alone.
        /// </summary>
        private static bool IsBondingRequired(Managers.Scanning.BleScanPair bleScanPair)
        {
            return bleScanPair.LeftHearingInstrument?.IsRandomResolvable == true ||
                bleScanPair.RightHearingInstrument?.IsRandomResolvable == true ||
                bleScanPair.LeftHearingInstrument?.IsP4P5 == true ||
                bleScanPair.RightHearingInstrument?.IsP4P5 == true;
        }

        /// <summary>
        /// Returns true only when this call created a new bond and false when the device was
        /// already bonded. If CreateBond leaves any state other than Bonded, it throws before
        /// anything is persisted.
        /// </summary>
        private static async Task<bool> BondDevice(IBLEDevice device)
        {
            if (device.BondedState != BLEBondState.Bonded)
            {
                // create bond
                await device.CreateBond();

                // check results
                if (device.BondedState != BLEBondState.Bonded)
                    throw new Managers.Scanning.BondingFailedException();

                _persistenceManager.SetDeviceBondState(device.BondedState, device.UUID);
                logger.Trace("{0} bonding completed", device.UUID);

                return true;
            }

            // Bond state is persisted and logged on the already-bonded path as well as after a new
            // bond is created.
            _persistenceManager.SetDeviceBondState(device.BondedState, device.UUID);

            logger.Trace("{0} bonding completed", device.UUID);

            return false;
        }
    }
}
