/*
 * Tracks the signal strength of the left and right hearing instruments and exposes it as bindable
 * levels, bar tints, labels and visibility flags. The constructor builds the labels and attaches
 * to the model's current hearing system. When the model reports a new system, it detaches the old
 * system's handlers before attaching the new one. Instrument RSSIUpdated events feed the level
 * properties, which scale percentages to fractions, and instrument property changes recolour that
 * side's bar through SomethingSeemsWrongWithHI. In demo mode a timer replaces real readings with
 * random values, and Dispose detaches the handlers, stops the timer and clears the references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using Common;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Model;
using MvvmCross.Core.ViewModels;
using Resources;

namespace Gandalf.ViewModels
{
    // NOTE: This ViewModel is used to monitor the RSSI values and display Left and / or Right values for each Hi.
    public class RSSIViewModel : MvxViewModel, IDisposable
    {
        #region Members

        /// <summary>
        /// Supplies the current hearing system and the DemoMode flag. Dispose sets it to null.
        /// </summary>
        private IHearingModel _HearingModel;

        /// <summary>
        /// The system currently attached. Only AttachToHearingSystem sets it, and Dispose clears
        /// it.
        /// </summary>
        internal IHearingSystem _HearingSystem;

        /// <summary>
        /// Refreshed from the system on each attach and set to null by Dispose.
        /// </summary>
        public IHearingInstrument HiLeft;
        public IHearingInstrument HiRight;

        private LabelViewModel _Header;
        private LabelViewModel _SubHeader;
        private LabelViewModel _LeftRSSILabel;
        private LabelViewModel _RightRSSILabel;

        private double _LeftRSSILevelValue;
        private double _RightRSSILevelValue;

        private GNColor _LeftProgressBarTintColor;
        private GNColor _RightProgressBarTintColor;

        /// <summary>
        /// Both stay false unless the constructor's configuration switch sets them.
        /// </summary>
        private bool _isLeftRSSVisible;
        private bool _isRightRSSVisible;

        private bool inScreenShotMode;

        /// <summary>
        /// Both fields start from the same theme style, and the constructor then sets a text colour
        /// on the failure one.
        /// </summary>
        private FontStyle SuccessLabelFontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonLeft;
        private FontStyle FailureLabelFontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonLeft;

        #endregion

        #region Properties

        public LabelViewModel Header
        {
            get
            {
                return _Header;
            }
            private set
            {
                if (value != _Header)
                {
                    _Header = value;
                    RaisePropertyChanged<LabelViewModel>(() => Header);
                }
            }
        }

        public LabelViewModel SubHeader
        {
            get
            {
                return _SubHeader;
            }
            private set
            {
                if (value != _SubHeader)
                {
                    _SubHeader = value;
                    RaisePropertyChanged<LabelViewModel>(() => SubHeader);
                }
            }
        }

        public LabelViewModel LeftRSSILabel
        {
            get
            {
                return _LeftRSSILabel;
            }
            private set
            {
                if (value != _LeftRSSILabel)
                {
                    _LeftRSSILabel = value;
                    RaisePropertyChanged<LabelViewModel>(() => LeftRSSILabel);
                }
            }
        }

        public LabelViewModel RightRSSILabel
        {
            get
            {
                return _RightRSSILabel;
            }
            private set
            {
                if (value != _RightRSSILabel)
                {
                    _RightRSSILabel = value;
                    RaisePropertyChanged<LabelViewModel>(() => RightRSSILabel);
                }
            }
        }

        /// <summary>
        /// Not exposed publicly. SomethingSeemsWrongWithHI copies one side's label text into one of
        /// these, depending on the instrument state.
        /// </summary>
        LabelViewModel SuccessLabelModel { get; set; }
        LabelViewModel FailureLabelModel { get; set; }

        public double LeftRSSILevelValue
        {
            get
            {
                return _LeftRSSILevelValue;
            }
            set
            {
                // The input is a percentage and the stored value is a fraction, so 20 becomes 0.2
                // and 100 becomes 1.0. The comparison is made against the stored fraction, so
                // assigning the same percentage twice raises nothing. The getter returns the
                // fraction, not the value that was assigned.
                var normalized = value / 100;
                if (Math.Abs(normalized - _LeftRSSILevelValue) > Double.Epsilon)
                {
                    _LeftRSSILevelValue = normalized;
                    RaisePropertyChanged<double>(() => LeftRSSILevelValue);
                }
            }
        }

        public double RightRSSILevelValue
        {
            get
            {
                return _RightRSSILevelValue;
            }
            set
            {
                // Same scaling and change check as LeftRSSILevelValue.
                var normalized = value / 100;
                if (Math.Abs(normalized - _RightRSSILevelValue) > Double.Epsilon)
                {
                    _RightRSSILevelValue = normalized;
                    RaisePropertyChanged<double>(() => RightRSSILevelValue);
                }
            }
        }

        /// <summary>
        /// Read from the light theme on every access rather than stored.
        /// </summary>
        public GNColor SuccessColor
        {
            get
            {
                return SharedThemeManager.LightTheme.BrandAlternate;
            }
        }

        public GNColor FailureColor
        {
            get
            {
                return SharedThemeManager.LightTheme.Element;
            }
        }

        public GNColor HeaderBackgroundColor
        {
            get
            {
                return SharedThemeManager.LightTheme.BackgroundDialog;
            }
        }

        /// <summary>
        /// The constructor writes the backing field directly, so the initial colour raises no
        /// notification. Only later changes through this setter do.
        /// </summary>
        public GNColor LeftProgressBarTintColor
        {
            get
            {
                return _LeftProgressBarTintColor;
            }

            set
            {
                if (value != _LeftProgressBarTintColor)
                {
                    _LeftProgressBarTintColor = value;
                    RaisePropertyChanged<GNColor>(() => LeftProgressBarTintColor);
                }
            }
        }

        public GNColor RightProgressBarTintColor
        {
            get
            {
                return _RightProgressBarTintColor;
            }

            set
            {
                if (value != _RightProgressBarTintColor)
                {
                    _RightProgressBarTintColor = value;
                    RaisePropertyChanged<GNColor>(() => RightProgressBarTintColor);
                }
            }
        }

        public bool IsLeftRSSVisible
        {
            get
            {
                return _isLeftRSSVisible;
            }
            set
            {
                // MvvmCross SetProperty stores the value and raises a change only when it differs.
                SetProperty(ref _isLeftRSSVisible, value);
            }
        }

        public bool IsRightRSSVisible
        {
            get
            {
                return _isRightRSSVisible;
            }
            set
            {
                SetProperty(ref _isRightRSSVisible, value);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after every SomethingSeemsWrongWithHI call, whether or not a colour changed.
        /// Level updates from RSSIUpdated do not raise it.
        /// </summary>
        public event EventHandler RSSIWasUpdated;

        #endregion

        #region Constructors

        public RSSIViewModel(IHearingModel hearingModel)
        {
            // Runs before the label models are built, so the failure style already carries the
            // failure colour when it is assigned below.
            FailureLabelFontStyle.TextColor = FailureColor;

            Header = new LabelViewModel
            {
                Text = new StringsIds("FinderSignalStrengthLabel").ToUpper(),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.Button1,
            };

            SubHeader = new LabelViewModel
            {
                Text = new StringsIds("FinderSignalBarsBody"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft,
            };

            SuccessLabelModel = new LabelViewModel
            {
                Text = new StringsIds(),
                FontStyle = SuccessLabelFontStyle,
            };

            FailureLabelModel = new LabelViewModel
            {
                Text = new StringsIds(),
                FontStyle = FailureLabelFontStyle,
            };

            LeftRSSILabel = new LabelViewModel
            {
                Text = new StringsIds("FinderSignalStrengthBarLabelLeft"),
                FontStyle = SuccessLabelFontStyle,
            };

            RightRSSILabel = new LabelViewModel
            {
                Text = new StringsIds("FinderSignalStrengthBarLabelRight"),
                FontStyle = SuccessLabelFontStyle,
            };


            // Zero scales to 0, which equals the default, so these assignments raise no change.
            LeftRSSILevelValue = 0;
            RightRSSILevelValue = 0;
            _LeftProgressBarTintColor = SuccessColor;
            _RightProgressBarTintColor = SuccessColor;

            // The Data Model
            _HearingModel = hearingModel;
            // Starts the demo timer if the model is already in demo mode.
            CheckDemoMode();

            // Detaching the old system before attaching the new one means only the current
            // instruments' events reach this instance.
            _HearingModel.CurrentHearingSystemChanged += delegate (IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
            {
                DetachFromHearingSystem(oldHearingSystem);
                AttachToHearingSystem(newHearingSystem);
            };

            // Attaches to the system that is already current. The handler above covers later
            // replacements.
            AttachToHearingSystem(_HearingModel.CurrentHearingSystem);

            // Outside demo mode, an instrument whose state orders below HiCommunicationEstablished
            // starts with the failure tint. This check relies on the enum's numeric order.
            if (!_HearingModel.DemoMode)
            {
                // Set colours as default for broken ones
                if (HiLeft.State < HearingInstrumentState.HiCommunicationEstablished)
                {
                    // Set the indicator class to FailureColor
                    LeftProgressBarTintColor = FailureColor;
                }
                if (HiRight.State < HearingInstrumentState.HiCommunicationEstablished)
                {
                    // Set the indicator class to FailureColor
                    RightProgressBarTintColor = FailureColor;
                }
            }

            // Example: LeftFirmPaired shows only the left bar, while NotPaired and
            // BilateralFirmPaired show both. Any other configuration leaves both flags false,
            // which hides both bars.
            switch (_HearingSystem.GetHearingSystemConfiguration())
            {
                // Only Right HI present
                case HearingSystemConfiguration.RightFirmPaired:
                    IsRightRSSVisible = true;
                    IsLeftRSSVisible = false;
                    break;

                // Only Left HI present
                case HearingSystemConfiguration.LeftFirmPaired:
                    IsRightRSSVisible = false;
                    IsLeftRSSVisible = true;
                    break;

                // No HI presented
                case HearingSystemConfiguration.NotPaired:
                // Bilateral
                case HearingSystemConfiguration.BilateralFirmPaired:
                    IsRightRSSVisible = true;
                    IsLeftRSSVisible = true;
                    break;

                default:
                    break;
            }
        }

        #endregion

        #region Cleanup

        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            // newHearingSystem must not be null, because its HILeft and HIRight are read and
            // subscribed to immediately.
            _HearingSystem = newHearingSystem;
            HiLeft = _HearingSystem.HILeft;
            HiRight = _HearingSystem.HIRight;

            HiLeft.PropertyChanged += HiPropertyChanged;
            HiRight.PropertyChanged += HiPropertyChanged;

            HiLeft.RSSIUpdated += LeftRSSI_Updated;
            HiRight.RSSIUpdated += RightRSSI_Updated;

            // Refreshes every binding, since the instruments and every value derived from them may
            // have changed.
            RaiseAllPropertiesChanged();
        }

        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            // Null is accepted for the case where there was no previous system.
            if (oldHearingSystem == null)
            {

                return;
            }
            // These must remove exactly the handlers AttachToHearingSystem added. Otherwise a
            // replaced system would keep updating this view model's levels and colours.
            oldHearingSystem.HILeft.PropertyChanged -= HiPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= HiPropertyChanged;
            oldHearingSystem.HILeft.RSSIUpdated -= LeftRSSI_Updated;
            oldHearingSystem.HIRight.RSSIUpdated -= RightRSSI_Updated;
        }

        /// <summary>
        /// Hearing Model property changed
        /// </summary>
        /// <param name="sender">Sending model</param>
        /// <param name="e">PropertyChange event arguments</param>
        void HearingModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-evaluates both sides and the demo timer only when DemoMode changed, and ignores
            // other model properties.
            if (e.PropertyName == PropertyUtility.GetPropertyName<bool>(() => _HearingModel.DemoMode))
            {
                SomethingSeemsWrongWithHI(HiLeft);
                SomethingSeemsWrongWithHI(HiRight);
                CheckDemoMode();
            }
        }

        /// <summary>
        /// Hearing Instrument property changed
        /// </summary>
        /// <param name="sender">Sending HI</param>
        /// <param name="e">PropertyChange event arguments</param>
        void HiPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is expected to be an attached instrument, since SomethingSeemsWrongWithHI
            // reads its State and Side.
            var hi = sender as IHearingInstrument;
            SomethingSeemsWrongWithHI(hi);
        }
        #endregion

        /// <summary>
        /// Rssi updated handler for the current Left Hearing Instrument.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event Arguments</param>
        void LeftRSSI_Updated(object sender, RSSIUpdatedEventArgs e)
        {
            // Passes the percentage through the setter, which scales it to the range 0 to 1.
            LeftRSSILevelValue = e.RSSIInfo.CurrentValuePercent;
        }

        /// <summary>
        /// Rssi updated handler for the current Right Hearing Instrument.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event Arguments</param>
        void RightRSSI_Updated(object sender, RSSIUpdatedEventArgs e)
        {
            RightRSSILevelValue = e.RSSIInfo.CurrentValuePercent;
        }

        public bool SomethingSeemsWrongWithHI(IHearingInstrument hi)
        {
            // Only TransientProblem and Paired count as healthy. Every other state,
            // HiCommunicationEstablished included, gives that side the failure tint.
            bool somethingIsWrong = hi.State != HearingInstrumentState.TransientProblem && hi.State != HearingInstrumentState.Paired;

            if (somethingIsWrong)
            {
                // Set the color for the problematic Hearing Instrument indicator gauge.
                if (hi.Side == HearingInstrumentSide.Left)
                {
                    LeftProgressBarTintColor = FailureColor;
                    FailureLabelModel.Text = LeftRSSILabel.Text;
                }
                else
                {
                    RightProgressBarTintColor = FailureColor;
                    FailureLabelModel.Text = RightRSSILabel.Text;
                }
            }
            else
            {
                if (hi.Side == HearingInstrumentSide.Left)
                {
                    LeftProgressBarTintColor = SuccessColor;
                    SuccessLabelModel.Text = LeftRSSILabel.Text;
                }
                else
                {
                    RightProgressBarTintColor = SuccessColor;
                    SuccessLabelModel.Text = RightRSSILabel.Text;
                }
            }

            // Raised on both branches so listeners can read the updated tints and label models.
            RSSIWasUpdated.Raise(this, EventArgs.Empty);
            return somethingIsWrong;
        }
        /// <summary>
        /// Generates a random number between 0-100 for each paired Hearing Instrument to simulate the current RSSI value retrieved from it
        /// </summary>
        void GenerateRandomRssiValues()
        {
            // Only instruments still in the Paired state get a new value, and the others keep
            // their last level.
            IEnumerable<IHearingInstrument> paired = _HearingSystem.GetPairedHearingInstruments();
            foreach (var hi in paired)
            {
                if (hi.State == HearingInstrumentState.Paired)
                {
                    Random rnd = new Random();
                    // The upper bound is exclusive, so the values run from 0 to 100 inclusive and
                    // scale to 0.0 through 1.0.
                    int rndNo = rnd.Next(0, 101);
                    if (hi.Side == HearingInstrumentSide.Left)
                    {
                        LeftRSSILevelValue = rndNo;
                    }
                    else
                    {
                        RightRSSILevelValue = rndNo;
                    }
                }
            }
        }


        #region DemoRSSITimer
        private global::Common.Timer _DemoRSSITimer;
        /// <summary>
        /// Converted to 1000 ms when the timer is created.
        /// </summary>
        public const double DemoTimerValue = 1.0; // respondes to signal strength changes once a second

        void CheckDemoMode()
        {
            // Either start or stop timer
            if (_HearingModel.DemoMode)
            {
                DemoRSSITimerStart();
            }
            else
            {
                // Stopping also discards the timer, so the next demo start creates a new one.
                if (_DemoRSSITimer != null && _DemoRSSITimer.TimerRunning)
                {
                    DemoRSSITimerStop();
                }
            }
        }

        void DemoRSSITimerStart()
        {
            // Created on first use and then reused. The expiry handler is attached only once, at
            // creation.
            if (_DemoRSSITimer == null)
            {
                _DemoRSSITimer = new global::Common.Timer(TimeSpan.FromMilliseconds(DemoTimerValue * 1000.0));
                _DemoRSSITimer.timerExpired += DemoRSSITimerTimedOut;
            }
            if (!_DemoRSSITimer.TimerRunning)
            {
                _DemoRSSITimer.StartTimer();
            }
        }

        void DemoRSSITimerStop()
        {
            if (_DemoRSSITimer != null)
            {
                _DemoRSSITimer.StopTimer();
                // Setting it to null lets CheckDemoMode and DemoRSSITimerStart treat the timer as
                // absent.
                _DemoRSSITimer = null;
            }
        }

        void DemoRSSITimerTimedOut(object sender, EventArgs e)
        {
            GenerateRandomRssiValues();
            // Restarted after each expiry so the random levels keep refreshing while demo mode
            // lasts.
            _DemoRSSITimer.Restart();
        }
        #endregion DemoRSSITimer

        public bool InScreenShotMode
        {
            get { return inScreenShotMode; }
            set
            {
                // Only setting this to true has an effect. Setting it back to false neither
                // restarts the timer nor restores live values.
                inScreenShotMode = value;
                if (inScreenShotMode)
                {
                    // Outside demo mode _DemoRSSITimer is null here. The fixed values become 0.2 and 0.8.
                    if (_DemoRSSITimer != null)
                    {
                        _DemoRSSITimer.StopTimer();
                    }
                    LeftRSSILevelValue = 20;
                    RightRSSILevelValue = 80;
                }
            }
        }

        #region IDisposable
        #region Cleanup

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs before the references are cleared, because it needs the instruments of
                // _HearingSystem.
                DetachFromHearingSystem(_HearingSystem);

                // If timer stil running then stop it and dispose of it.
                DemoRSSITimerStop();

                HiLeft = null;
                HiRight = null;

                _HearingSystem = null;
                _HearingModel = null;
            }
        }
        #endregion Cleanup
        ~RSSIViewModel()
        {
            // Dispose(false) does nothing, since every cleanup step here runs only when disposing
            // is true.
            Dispose(false);
        }
        #endregion IDisposable
    }
}
