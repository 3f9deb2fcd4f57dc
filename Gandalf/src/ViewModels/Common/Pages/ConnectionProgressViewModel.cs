/*
 * Page element that wraps the entry-flow connection progress view model and drives its left and
 * right device indicators from live hearing instrument states. Unless demo mode is active or
 * auto-update is off, the constructor takes the current hearing system from the IHearingModel
 * singleton. Assigning that system subscribes to the left and right instruments and shows their
 * present states at once. After that, each State change on an instrument is mapped to a connection
 * status through the public UpdateDisplay, which callers may also use directly with an explicit
 * state and tint. Dispose detaches the handlers from the system's instruments.
 */
using System.Linq;
using Gandalf.ViewModels.EntryFlow.Elements;
using Gandalf.Classes;
using Model;
using MvvmCross.Platform;

namespace Gandalf.ViewModels.Common.Pages
{
    public class ConnectionProgressViewModel : PageElementViewModel
    {
        public ConnectionProgressViewModel(bool enableCheckMark, bool autoUpdate = true)
        {
            // The inner view model receives the same autoUpdate flag, and the check-mark option is
            // set on it directly.
            ConnectionStatus = new Gandalf.ViewModels.EntryFlow.Elements.ConnectionProgressViewModel(autoUpdate) {EnableCheckMark = enableCheckMark};

            if (!DemoModeHelper.IsInDemoMode && autoUpdate)
            {
                HearingSystem = Mvx.GetSingleton<IHearingModel>().CurrentHearingSystem;
            }
        }

        public Gandalf.ViewModels.EntryFlow.Elements.ConnectionProgressViewModel ConnectionStatus { get; private set; }

        public bool HideErrors
        {
            get { return ConnectionStatus.HideErrors; }
            set { ConnectionStatus.HideErrors = value; }
        }

        private IHearingSystem hearingSystem;

        private IHearingSystem HearingSystem
        {
            get { return hearingSystem; }
            set
            {
                hearingSystem = value;
                if (value != null)
                {
                    // Only the first instrument found on each side is observed; a side with no
                    // instrument stays null and is skipped below.
                    var leftHi = hearingSystem.HearingInstruments.FirstOrDefault(x => x.Side == HearingInstrumentSide.Left);
                    var rightHi = hearingSystem.HearingInstruments.FirstOrDefault(x => x.Side == HearingInstrumentSide.Right);

                    if (leftHi != null)
                    {
                        // The instruments keep this element referenced until Dispose removes
                        // the handlers.
                        leftHi.PropertyChanged += HI_PropertyChanged;
                    }
                    if (rightHi != null)
                    {
                        rightHi.PropertyChanged += HI_PropertyChanged;
                    }
                    // Shows the current states right away, because the handlers fire only on later
                    // changes.
                    UpdateDisplay(leftHi);
                    UpdateDisplay(rightHi);
                }
            }
        }

        /// <summary>
        /// Picks the left or right device view model by side, applies or resets the tint, then maps
        /// the instrument state to a connection status. Passing no tint restores the device's
        /// default tint, so a tint from an earlier call does not stay. Example: Right with
        /// Connected sets the right device to ConnectionSucceeded.
        /// </summary>
        public void UpdateDisplay(HearingInstrumentSide side, HearingInstrumentState state, GNColor? tintColor = null)
        {
            var deviceProgressViewModel = side == HearingInstrumentSide.Left ? ConnectionStatus.LeftDeviceProgressViewModel : ConnectionStatus.RightDeviceProgressViewModel;
            
            if (tintColor.HasValue)
            {
                deviceProgressViewModel.ApplyTintColor(tintColor.Value);
            }
            else
            {
                deviceProgressViewModel.ResetTintColor();
            }
            
            switch (state)
            {
                case HearingInstrumentState.NotAvailable:
                    deviceProgressViewModel.Status = Gandalf.ConnectionProgress.ConnectionStatus.NotAvailable;
                    break;
                case HearingInstrumentState.ConnectionFailed:
                    deviceProgressViewModel.Status = Gandalf.ConnectionProgress.ConnectionStatus.ConnectionFailed;
                    break;
                case HearingInstrumentState.Connecting:
                    deviceProgressViewModel.Status = Gandalf.ConnectionProgress.ConnectionStatus.Connecting;
                    break;
                case HearingInstrumentState.Connected:
                    deviceProgressViewModel.Status = Gandalf.ConnectionProgress.ConnectionStatus.ConnectionSucceeded;
                    break;
                // Any state outside the four handled values throws NotSupportedException instead
                // of leaving the previous status on screen.
                default:
                    throw new System.NotSupportedException(string.Format("The state '{0}' is not supported", state));
            }
        }

        private void UpdateDisplay(IHearingInstrument hi)
        {
            if (hi == null)
            {
                return;
            }
            this.UpdateDisplay(hi.Side, hi.State);
        }

        private void HI_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var hi = sender as IHearingInstrument;
            
            if (hi == null || e.PropertyName != nameof(IHearingInstrument.State))
            {
                return;
            }

            UpdateDisplay(hi);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && hearingSystem != null)
            {
                foreach (var hi in hearingSystem.HearingInstruments)
                {
                    hi.PropertyChanged -= HI_PropertyChanged;
                }
            }
        }
    }
}
