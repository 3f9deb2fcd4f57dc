/*
 * Picks message ids and status colours for the hearing-instrument error and progress screens,
 * based on the instruments paired in the current hearing system. The constructor blocks on the
 * hearing-model singleton and records once whether more than one instrument is paired. The message
 * properties choose a "Single" string variant when the system is not binaural.
 * UpdateProgressDisplay walks left then right, reads each side's live state, optionally overrides
 * it, and pushes state and colour to a ConnectionProgressViewModel.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud;
using Common;
using Gandalf.ROS.Common;
using Gandalf.ROS.InstallRfx;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Plugin.Battery.Abstractions;

namespace Gandalf.ROS
{
    public class ErrorDisplayHelper
    {
        Model.IHearingModel hm;

        public ErrorDisplayHelper()
        {
            // Result blocks until the singleton task completes; the model is kept, so GetState
            // reads live states on every call.
            hm = Singleton.Get<Model.IHearingModel>().Result;

            // Fixed at construction: two paired instruments give true, one or none give false, so
            // later pairing changes do not switch the wording.
            IsBinauralSystem = hm.CurrentHearingSystem.GetPairedHearingInstruments().Count > 1;
        }

        public Model.HearingInstrumentState LeftState => GetState(Model.HearingInstrumentSide.Left);
        public Model.HearingInstrumentState RightState => GetState(Model.HearingInstrumentSide.Right);

        /// <summary>
        /// Fixed order, left then right, which is the order UpdateProgressDisplay updates the sides
        /// in.
        /// </summary>
        public IEnumerable<Model.HearingInstrumentSide> Sides
        {
            get
            {
                yield return Model.HearingInstrumentSide.Left;
                yield return Model.HearingInstrumentSide.Right;
            }
        }

        public bool IsBinauralSystem { get; }

        public Classes.StringsIds InstallationFailedPleaseRestart
        {
            get
            {
                // Non-binaural systems get the "Single" wording; the other message properties
                // below follow the same rule.
                if (!IsBinauralSystem)
                    return new Classes.StringsIds(Classes.StringsIds.Strings.ROSRftInstallationFailedPleaseRestartHiBodySingle);
                else
                    return new Classes.StringsIds(Classes.StringsIds.Strings.ROSRftInstallationFailedPleaseRestartHiBody);

            }
        }
        public Classes.StringsIds InstallationFailedPleaseRestartHiAndTryLaterMessage
        {
            get
            {
                if (!IsBinauralSystem)
                    return new Classes.StringsIds(Classes.StringsIds.Strings.ROSRftInstallationFailedPleaseRestartHiAndTryLaterBodySingle);
                else
                    return new Classes.StringsIds(Classes.StringsIds.Strings.ROSRftInstallationFailedPleaseRestartHiAndTryLaterBody);
            }
        }
        public Classes.StringsIds InstallationFailedAndRestoredMessage
        {
            get
            {
                if (!IsBinauralSystem)
                    return new Classes.StringsIds(Classes.StringsIds.Strings.ROSRftInstallationFailedAndRestoredMessageLabelSingle);
                else
                    return new Classes.StringsIds(Classes.StringsIds.Strings.ROSRftInstallationFailedAndRestoredMessageLabel);
            }
        }
        public Classes.StringsIds CancelRfuInstallationMessage
        {
            get
            {
                if (!IsBinauralSystem)
                    return new Classes.StringsIds(Classes.StringsIds.Strings.RFUInstallationErrorAbortNotificationBodySingle);
                else
                    return new Classes.StringsIds(Classes.StringsIds.Strings.RFUInstallationErrorAbortNotificationBody);
            }
        }

        public void UpdateProgressDisplay(ViewModels.Common.Pages.ConnectionProgressViewModel vm, Model.HearingInstrumentState? forcedState = null, bool useAutoColor = true)
        {
            foreach (var side in Sides)
            {
                var state = GetState(side);
                // The forced state replaces only states other than NotReady, so a side with no
                // paired instrument stays NotReady. Example: forcedState Connected with only the
                // left paired shows left Connected and right NotReady.
                if (state != Model.HearingInstrumentState.NotReady && forcedState.HasValue)
                    state = forcedState.Value;

                // With useAutoColor false a null colour is passed.
                vm.UpdateDisplay(side, state, useAutoColor ? ColorForConnectionState(state) : null);
            }
        }

        /// <summary>
        /// A side with no paired instrument reads as NotReady.
        /// </summary>
        Model.HearingInstrumentState GetState(Model.HearingInstrumentSide side) => hm.CurrentHearingSystem.GetPairedHearingInstruments().FirstOrDefault(x => x.Side == side)?.State ?? Model.HearingInstrumentState.NotReady;

        /// <summary>
        /// Connected maps to no colour; every other state, NotReady included, maps to the light
        /// theme's alert colour.
        /// </summary>
        GNColor? ColorForConnectionState(Model.HearingInstrumentState state)
        {
            switch (state)
            {
                default:
                    return SharedThemeManager.LightTheme.Alert;
                case Model.HearingInstrumentState.Connected:
                    return null;
            }
        }

    }
}
