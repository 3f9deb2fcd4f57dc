/*
 * Offers scanned BLE pairs to the user one at a time until one is accepted. The constructor copies
 * the pairs into a queue in enumeration order, and DisplayPairingDialogs drains that queue, so
 * each pair is shown at most once per manager.
 */
using Common;
using Common.Logging;
using Model.Managers.Scanning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowDialogManager
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<EntryFlowDialogManager>();

        private readonly EntryFlowDialogs _dialog;

        /// <summary>
        /// Pairs not yet shown. A dequeued pair stays gone even when the loop returns early, so a
        /// later call resumes with the rest.
        /// </summary>
        private readonly Queue<BleScanPair> _foundDevicesQueue = new Queue<BleScanPair>();

        public EntryFlowDialogManager(IEnumerable<BleScanPair> scanPairList, EntryFlowViewModel entryFlowViewModel)
        {
            _dialog = new EntryFlowDialogs(entryFlowViewModel);
            scanPairList.ForEach(pair => _foundDevicesQueue.Enqueue(pair));
        }

        /// <summary>
        /// Returns the first pair answered Yes. No, Ok and a missing dialog move on to the next
        /// pair, and null comes back once the queue is empty, including when it started empty.
        /// </summary>
        public async Task<BleScanPair> DisplayPairingDialogs()
        {
            while (_foundDevicesQueue.Any())
            {
                var bleScanPair = _foundDevicesQueue.Dequeue();
                var dialogResult = await _dialog.ShowRandomPairingDialog(bleScanPair);
                switch (dialogResult)
                {
                    case EntryFlowDialogs.Answer.NoMatchingDialog:
                        logger.Error("DisplayPairingDialogs - ScanPair did not match a valid dialog");
                        break;
                    case EntryFlowDialogs.Answer.Yes:
                        return bleScanPair;
                    case EntryFlowDialogs.Answer.No:
                    case EntryFlowDialogs.Answer.Ok:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return null;
        }
    }
}
