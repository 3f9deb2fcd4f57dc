/*
 * Decides whether hearing instruments need a Bluetooth bond and creates one for each side.
 * IsBondStateCorrect answers from the hearing model's demo and platform flags and from a check on
 * each connected instrument of the live hearing system. CreateBond first filters a scanned pair by
 * random resolvable address or the IsP4P5 flag. It then bonds the left device before the right and
 * waits between them for binaural pairs. Each existing or new bond is recorded in persistence
 * through the static manager that the constructor sets, and BondDevice relies on that manager.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BLE;
using Common.Logging;
using Model;
using Model.Managers.Scanning;
using Persistence;

namespace Gandalf.Managers.BondManager
{
	public class BondingManager : IBondingManager
	{
		private readonly Model.IHearingModel _hearingModel;
		/// <summary>
		/// Static so that the static BondDevice can use it; each constructor call replaces the
		/// value.
		/// </summary>
		static IPersistenceManager _persistenceManager;
	    private readonly IHearingSystem _liveHearingSystem;
	    private static readonly ILogger logger = LogProvider.LogManager.GetLogger<BondingManager>();

        public BondingManager(Model.IHearingModel hearingModel, IPersistenceManager persistenceManager)
		{
			_hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
			_persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
		    _liveHearingSystem = hearingModel.LiveHearingSystem;
		}

        public bool IsBondStateCorrect()
        {
            // In demo mode, or when not running on Android, the answer is true. Otherwise All runs
            // over the connected instruments, which also gives true when none are connected.
            return _hearingModel.DemoMode || !_hearingModel.RunningOnDroid ||
                   _liveHearingSystem.GetConnectedHearingInstruments().All(IsHIBondedStateCorrect);
        }

        private bool IsHIBondedStateCorrect(IHearingInstrument hi)
        {
            if (DoesHiPlatformDictateBondedConnection(hi.Info))
                return true;

            if (hi.State == HearingInstrumentState.Connected)
            {
                var llbond = hi.LLBondState;

                return true;
            }
            return true;
        }

        private bool DoesHiPlatformDictateBondedConnection(HearingInstrumentInfo info)
        {
            if (info.IsP4 && info.IsP5)
                return true;

            if (info.IsP6)
                return false;

            if (info.IsD1) 
                return true;
            return true;
        }

        public async Task CreateBond(BleScanPair bleScanPair)
	    {
            if (!IsBondingRequired(bleScanPair))
                return;

            // Stays false when the left side is missing or was already bonded, and in both cases
            // the delay before the right side is skipped.
            bool bondingLeft = false;
            if (bleScanPair.LeftHearingInstrument?.Device != null)
                bondingLeft = await BondDevice(bleScanPair.LeftHearingInstrument.Device);

            if (bleScanPair.RightHearingInstrument?.Device != null)
            {
                // Example: in a binaural pair whose left side needed a new bond, the right side
                // waits GNConstants.BondingDelay. If the left side was already bonded, the right
                // side is bonded at once.
                if (bleScanPair.Configuration == HearingSystemConfiguration.Binaural && bondingLeft)
                    await Task.Delay(GNConstants.BondingDelay);

                await BondDevice(bleScanPair.RightHearingInstrument.Device);
            }
	    }

	    private static bool IsBondingRequired(BleScanPair bleScanPair)
	    {
	        // Any side with a random resolvable address or the IsP4P5 flag is enough. A missing
	        // side counts as false through the null-conditional comparison with true.
	        return
	            bleScanPair.LeftHearingInstrument?.IsRandomResolvable == true ||
	            bleScanPair.RightHearingInstrument?.IsRandomResolvable == true ||
	            bleScanPair.LeftHearingInstrument?.IsP4P5 == true ||
	            bleScanPair.RightHearingInstrument?.IsP4P5 == true;
	    }

	    /// <summary>
	    /// Returns false when already bonded, so no delay is added; the bonded state is stored on
	    /// both paths. Throws when creating the bond does not leave the device bonded.
	    /// </summary>
	    private static async Task<bool> BondDevice(IBLEDevice device)
        {
	        if (device.BondedState == BLEBondState.Bonded)
	        {
	            _persistenceManager.SetDeviceBondState(device.BondedState, device.UUID);
	            var message = $"{device.UUID} bonding completed";
	            logger.Trace(message);
                return false;
            }

            await device.CreateBond();
            // The state is read again after CreateBond; anything other than Bonded throws, and
            // nothing is persisted.
            if (device.BondedState != BLEBondState.Bonded)
                throw new BondingFailedException();
            _persistenceManager.SetDeviceBondState(device.BondedState, device.UUID);
            logger.Trace($"{device.UUID} bonding completed");
            return true;
        }
	}
}
