/*
 * Shows the pairing confirmation dialogs for a scanned pair and returns the user's choice as an
 * awaitable Answer. ShowRandomPairingDialog creates a TaskCompletionSource, passes it to the
 * monaural or binaural dialog builder and returns its Task. That task completes when a dialog
 * button's command runs, or at once with NoMatchingDialog for other configurations. Message texts
 * come from Strings resources, with paragraphs joined by a blank line and the "[HI NAME]"
 * placeholder replaced by the device name. The owning view model is kept so that one binaural
 * button can refresh a scan overview screen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gandalf.Classes;
using Model;
using MvvmCross.Core.ViewModels;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using Model.Managers.Scanning;
using Resources;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowDialogs
    {
        /// <summary>
        /// The owning view model is used only to refresh it after the user chooses search when one
        /// side is missing.
        /// </summary>
        private readonly EntryFlowViewModel _entryFlowViewModel;

        public enum Answer : int { NoMatchingDialog, Yes, No, Ok }

        /// <summary>
        /// This goes between a body paragraph and its closing paragraph, leaving one empty line
        /// between them.
        /// </summary>
        private readonly string _lineShifts = "\n\n";

        public EntryFlowDialogs(EntryFlowViewModel entryFlowViewModel)
        {
            _entryFlowViewModel = entryFlowViewModel;
        }

        /// <summary>
        /// The returned task stays pending until the user presses a button, so callers awaiting it
        /// are suspended for as long as the dialog is open.
        /// </summary>
        public Task<Answer> ShowRandomPairingDialog(BleScanPair scanPair)
        {
            var taskCompletionSource = new TaskCompletionSource<Answer>();

            var hearingSystemConfiguration = scanPair.Configuration;
            switch (hearingSystemConfiguration)
            {
                case HearingSystemConfiguration.MonauralRight:
                case HearingSystemConfiguration.MonauralLeft:
                    {
                        // The side flag comes from the configuration: MonauralLeft gives true and
                        // MonauralRight gives false.
                        AskUserToConfirmPairingMonaural(scanPair.DeviceName, scanPair.Configuration == HearingSystemConfiguration.MonauralLeft, taskCompletionSource);
                        break;
                    }
                case HearingSystemConfiguration.Binaural:
                    {
                        AskUserToConfirmPairingBinaural(scanPair, taskCompletionSource);
                        break;
                    }
                default:
                    {
                        // Configurations with no dialog complete the task at once, so an awaiting
                        // caller continues without showing anything.
                        taskCompletionSource.SetResult(Answer.NoMatchingDialog);
                        break;
                    }
            };

            return taskCompletionSource.Task;
        }

        private void AskUserToConfirmPairingBinaural(BleScanPair scanPair, TaskCompletionSource<Answer> taskCompletionSource)
        {
            StringsIds buttonText = null;
            StringsIds title = null;
            StringsIds message = null;
            StringsIds buttonTextLeft = null;
            StringsIds buttonTextRight = null;
            GNOrientation orientation;

            string missingHALetter = string.Empty;
            bool isOneSideMissing = false;
            // Only one missing side is handled. If both instruments were marked missing, this
            // first branch wins.
            if (scanPair.LeftHearingInstrument.IsMissing)
            {
                isOneSideMissing = true;
                missingHALetter = Strings.DroidPairBodyFinishMissingRight;
                buttonText = new StringsIds("DroidPairButtonConnectMissingRight");

            }
            else if (scanPair.RightHearingInstrument.IsMissing)
            {
                isOneSideMissing = true;
                missingHALetter = Strings.DroidPairBodyFinishMissingLeft;
                buttonText = new StringsIds("DroidPairButtonConnectMissingLeft");
            }

            // One side only
            if (isOneSideMissing)
            {
                title = new StringsIds("DroidPairTitleMissing");
                message = new StringsIds("DroidPairBodySet", InsertHiName(missingHALetter, scanPair.DeviceName));
                buttonTextLeft = buttonText;
                buttonTextRight = new StringsIds("DroidPairButtonSearch");
                orientation = GNOrientation.Vertical;
            }
            else // Both sides
            {
                title = new StringsIds("DroidPairTitleSet");
                // For device "X", the text is DroidPairBodySet, then "\n\n", then
                // DroidPairBodyFinishSet, with every "[HI NAME]" replaced by "X".
                message = new StringsIds("DroidPairBodySet", InsertHiName(Strings.DroidPairBodySet + _lineShifts + Strings.DroidPairBodyFinishSet, scanPair.DeviceName));
                buttonTextLeft = new StringsIds("DroidPairButtonYes");
                buttonTextRight = new StringsIds("DroidPairButtonNo");
                orientation = GNOrientation.Horizontal;
            }

            // The left-hand text (connect-missing or yes) is wired to Answer.Yes.
            var button = DialogViewModelInitArguments.CreateDefaultButton(buttonTextLeft, new MvxCommand(() =>
            {
                taskCompletionSource.SetResult(Answer.Yes);
            }));

            // The right-hand text (search or no) is wired to Answer.No.
            var buttonNegative = DialogViewModelInitArguments.CreateDefaultButton(buttonTextRight, new MvxCommand(() =>
            {
                taskCompletionSource.SetResult(Answer.No);
                // The refresh happens only on the search button of the one-side dialog. The cast
                // yields null for any owner that is not a scan overview, and then nothing is
                // refreshed.
                if (isOneSideMissing)
                {
                    var pairingViewModel = _entryFlowViewModel as PairingFlowScanOverviewViewModel;
                    if(pairingViewModel != null)
                    { 
                        pairingViewModel.Refresh();
                    }
                }
            }));
            // The negative button goes first in the list, ahead of the positive one.
            var buttons = new List<DialogButtonViewModel> { buttonNegative, button };

            DialogViewModel.ShowDialog(title, message, buttons, float.NaN, DialogPlacement.NotSet, null, false, null, true, orientation, uitestid: "DialogBoxPairWithHis");
        }

        /// <summary>
        /// Builds the single-instrument dialog with the same yes/no mapping as the binaural one,
        /// and no refresh on No.
        /// </summary>
        private void AskUserToConfirmPairingMonaural(string hiName, bool isMonauralLeft, TaskCompletionSource<Answer> taskCompletionSource)
        {
            var title = new StringsIds("DroidPairTitleSingle");
            string messageStr;
            string messageId;

            if (isMonauralLeft)
            {
                // For device "X" on the left side, the text is DroidPairBodyLeft + "\n\n" +
                // DroidPairBodyFinishSolo with "[HI NAME]" turned into "X".
                messageStr = InsertHiName(Strings.DroidPairBodyLeft + _lineShifts + Strings.DroidPairBodyFinishSolo, hiName);
                messageId = "DroidPairBodyLeft";
            }
            else
            {
                messageStr = InsertHiName(Strings.DroidPairBodyRight + _lineShifts + Strings.DroidPairBodyFinishSolo, hiName);
                messageId = "DroidPairBodyRight";
            }

            var message = new StringsIds(messageId, messageStr);

            var buttonPositive = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("DroidPairButtonYes"), new MvxCommand(() =>
            {
                taskCompletionSource.SetResult(Answer.Yes);
            }));

            var buttonNegative = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("DroidPairButtonNo"), new MvxCommand(() =>
            {
                taskCompletionSource.SetResult(Answer.No);
            }));

            // This uses a shorter ShowDialog overload than the binaural path but the same UI test
            // id. Here too, negative comes before positive.
            DialogViewModel.ShowDialog(title, message, new[] { buttonNegative, buttonPositive }, "DialogBoxPairWithHis");
        }



        private string InsertHiName(string textWithPlaceholder, string hiName)
        {
            // Every occurrence of the placeholder is replaced, and text without it comes back
            // unchanged. A null name removes the placeholder, because string.Replace treats a null
            // new value as empty.
            return textWithPlaceholder.Replace("[HI NAME]", hiName);
        }
    }
}
