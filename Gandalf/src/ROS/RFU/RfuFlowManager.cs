/*
 * Holds RFU flows by Id, seeded from the cache at construction. HandleAbortedInstallation finds a
 * flow whose installation had started and opens the resume page for it.
 * GetWorstHiModeForPairedHearingInstruments asks the firmware manager for each paired instrument's
 * mode. It maps each answer onto a private enum ordered by severity, so the minimum is the worst
 * mode, then maps the result back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Model;
using MvvmCross.Platform;

namespace Gandalf.ROS.RFU
{
    public class RfuFlowManager : NavigationStateManager<Guid, RfuFlow>
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RfuFlowManager>();

        public RfuFlowManager()
        {
            // If the cache has no items, the manager starts empty.
            if (ROSCacheHelper.RfuCache.Items != null)
            {
                AddRange(ROSCacheHelper.RfuCache.Items.Select(x => new KeyValuePair<Guid, RfuFlow>(x.Id, x)));
            }
        }

        public void HandleAbortedInstallation()
        {
            logger.Trace("Checking for aborted RFU installations");

            // Only the first started flow is offered for resume.
            var resumableFlow = ROSCacheHelper.RfuCache.StartedFlows.FirstOrDefault();

            if (resumableFlow != null)
            {
                // Marks the package at which the interrupted installation stopped as the recovery
                // start.
                resumableFlow.RecoveryStartIndex = resumableFlow.CurrentPackageIndex;

                NavigationHelper.ShowViewModel<RfuResumeViewModel>(new PageViewModelInitArguments {FlowId = resumableFlow.Id});
            }
        }

        /// <summary>
        /// Numeric order encodes severity, lower being worse, so comparison picks the worst mode.
        /// </summary>
        private enum OrderedHiMode
        {
            NotFound = 0,
            FoundInDfuMode = 1,
            FoundInNormalMode = 2
        }

        public async System.Threading.Tasks.Task<FirmwareUpdateManagerHIMode> GetWorstHiModeForPairedHearingInstruments()
        {
            var fwMgr = Mvx.GetSingleton<IFirmwareUpdateManager>();
            var hm = Mvx.GetSingleton<IHearingModel>();

            // Starts at the best mode, so with no paired instruments the result is
            // HIFoundInNormalMode.
            OrderedHiMode mode = OrderedHiMode.FoundInNormalMode;
            // Instruments are queried one after another, each awaited before the next.
            foreach (var hearingInstrument in hm.LiveHearingSystem.GetPairedHearingInstruments().ToArray())
            {
                var hiMode = await fwMgr.GetFirmwareUpdateHIModeAsync(hearingInstrument.Info.HIID, true);
                OrderedHiMode newMode = AsOrderedHiMode(hiMode);
                // NotFound is the worst case and returns at once, skipping the rest. Example: left
                // DFU and right normal give DFU; left NotFound gives NotFound without querying the
                // right.
                if (newMode == OrderedHiMode.NotFound)
                    return AsUnorderedHiMode(newMode);
                if (newMode < mode)
                    mode = newMode;
            }

            return AsUnorderedHiMode(mode);
        }

        private OrderedHiMode AsOrderedHiMode(FirmwareUpdateManagerHIMode original)
        {
            switch (original)
            {
                case FirmwareUpdateManagerHIMode.HIFoundInDFUMode:
                    return OrderedHiMode.FoundInDfuMode;
                case FirmwareUpdateManagerHIMode.HIFoundInNormalMode:
                    return OrderedHiMode.FoundInNormalMode;
                case FirmwareUpdateManagerHIMode.NotFound:
                    return OrderedHiMode.NotFound;
                default:
                    // Any other mode value throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private FirmwareUpdateManagerHIMode AsUnorderedHiMode(OrderedHiMode original)
        {
            switch (original)
            {
                case OrderedHiMode.NotFound:
                    return FirmwareUpdateManagerHIMode.NotFound;
                case OrderedHiMode.FoundInDfuMode:
                    return FirmwareUpdateManagerHIMode.HIFoundInDFUMode;
                case OrderedHiMode.FoundInNormalMode:
                    return FirmwareUpdateManagerHIMode.HIFoundInNormalMode;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
