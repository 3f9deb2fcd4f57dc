/*
 * A test page's view model that exposes the gain settings of the current hearing system (bass,
 * middle and treble bands, cutoff and crossover selectors, and per-handle soft and loud offsets)
 * and writes changes to every connected hearing instrument. The constructor takes the hearing
 * model singleton, subscribes to its current-system changes and attaches to the left and right
 * instruments. When an instrument reports a change to its state, gain info or remote fine-tuning
 * flag, the model re-raises its derived properties so bound controls refresh. Every edit reads an
 * instrument's GainInfo, changes one field and assigns it back, so each instrument receives the
 * new value through its GainInfo setter.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Common;
using Model;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Gandalf.ViewModels
{
    /// <summary>
    /// Getters read from whichever instrument the hearing system reports, so the displayed values
    /// come from one device while setters and commands apply to all connected ones.
    /// </summary>
    public class TestGainViewModel : MvxViewModel
    {
        /// <summary>
        /// Bound in the constructor; the float commands take raw slider positions, which the
        /// handlers round to whole numbers before storing them.
        /// </summary>
        public MvxCommand OnResetGainCommand { get; private set; }
        public MvxCommand<float> OnBassSliderChangedCommand { get; private set; }
        public MvxCommand<float> OnMiddleSliderChangedCommand { get; private set; }
        public MvxCommand<float> OnTrebleSliderChangedCommand { get; private set; }
        public MvxCommand<float> OnGainHandleSoftSliderChangedCommand { get; private set; }
        public MvxCommand<float> OnGainHandleLoudSliderChangedCommand { get; private set; }

        /// <summary>
        /// Returning the min value allowed for Bass, Middle or Treble
        /// </summary>
        public int MinGainBandValue
        {
            // Exposed for binding slider ranges; the slider handlers below do not check against
            // this bound or MaxGainBandValue themselves.
            get { return -24; }
        }
        
        /// <summary>
        /// Returning the max value allowed for Bass, Middle or Treble
        /// </summary>
        public int MaxGainBandValue
        {
            get { return 24; }
        }

        /// <summary>
        /// Shown instead of live values when no instrument is connected, and compared with live
        /// values to decide whether a reset would change anything.
        /// </summary>
        private static GainInfo DefaultGainInfo(IHearingInstrument hearingInstrument)
        {
            return GainInfo.Default(hearingInstrument.Info);
        }

        private IHearingModel hearingModel;
        private IHearingSystem hearingSystem;

        /// <summary>
        /// Cached at attach time so ResetGainAllowed can read both sides without going back through
        /// the hearing system.
        /// </summary>
        IHearingInstrument hiLeft;
        IHearingInstrument hiRight;

        /// <summary>
        /// Must run before any getter is read, because every property dereferences hearingSystem;
        /// the constructor and OnCurrentHearingSystemChanged are its only callers.
        /// </summary>
        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            hearingSystem = newHearingSystem;

            hiLeft = hearingSystem.HILeft;
            hiRight = hearingSystem.HIRight;

            hiLeft.PropertyChanged += HearingInstrumentPropertyChanged;
            hiRight.PropertyChanged += HearingInstrumentPropertyChanged;

            // Everything shown depends on the new system, so all bindings are refreshed at once
            // instead of waiting for an instrument event.
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Unsubscribes from the instruments of the given system, not from the cached fields, so
        /// the old system's handlers are removed even after the fields have been replaced.
        /// </summary>
        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= HearingInstrumentPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= HearingInstrumentPropertyChanged;

        }

        public bool ResetGainAllowed
        {
            get 
            { 
                // True only with both sides connected and at least one side differing from its
                // device's defaults, so the reset button stays disabled when there is nothing to
                // reset.
                return hearingSystem.HearingSystemFullyConnected()
                    && (hiLeft.GainInfo != DefaultGainInfo(hiLeft) || hiRight.GainInfo != DefaultGainInfo(hiRight)); 
            }
        }

        public GainInfo GainInfo
        {
            get 
            {
                // If even the best available instrument is disconnected, defaults built from its
                // Info are shown instead of stale values.
                IHearingInstrument hi = hearingSystem.GetHearingInstrumentWithBestAvailableState();
                if (hi.State == HearingInstrumentState.Disconnected)
                    return DefaultGainInfo(hi);
                return hi.GainInfo; 
            }
        }

        public bool GainAdjustmentAllowedBassTreble
        {
            get { return hearingSystem.HearingSystemFullyConnected(); }
        }

        public bool GainAdjustmentAllowedMiddle
        {
            get 
            {
                if (!hearingSystem.HearingSystemFullyConnected())
                    return false;

                // Middle support is taken from one connected instrument and assumed to hold for
                // both; a null result keeps the control disabled.
                IHearingInstrument hi = hearingSystem.GetConnectedHearingInstrument();
                return hi != null && hi.GainInfo.MiddleSupported; 
            }
        }

        public bool GainAdjustmentAllowedCutoff
        {
            get
            {
                if (!hearingSystem.HearingSystemFullyConnected())
                    return false;

                IHearingInstrument hi = hearingSystem.GetConnectedHearingInstrument();
                return hi != null && hi.GainInfo.CutoffFrequencySelectorSupported; 
            }
        }

        public int CutoffFrequencySelector
        {
            get 
            { 
                return (int)GainInfo.CutoffFrequencySelector; 
            }
            set
            {
                // The value is first written to the displayed GainInfo so the getter reflects it,
                // then copied into each connected instrument's own GainInfo and assigned back.
                GainInfo.CutoffFrequencySelector = (GainInfo.CutoffFrequencySelectorType)value;
                foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
                {
                    var gainInfo = hi.GainInfo;
                    gainInfo.CutoffFrequencySelector = (GainInfo.CutoffFrequencySelectorType)value;
                    hi.GainInfo = gainInfo;
                }
            }
        }

        public bool GainAdjustmentAllowedCrossover
        {
            get
            {
                if (!hearingSystem.HearingSystemFullyConnected())
                    return false;
                
                IHearingInstrument hi = hearingSystem.GetConnectedHearingInstrument();
                return hi != null && hi.GainInfo.CrossoverFrequencySelectorsSupported; 
            }
        }

        public int CrossoverFrequencyLowSelector
        {
            get 
            {
                return (int)GainInfo.CrossoverFrequencyLowSelector; 
            }
            set
            {
                // The displayed value is updated before the per-instrument check, so a rejected
                // choice can still show until the change notification below makes bindings read it
                // again.
                GainInfo.CrossoverFrequencyLowSelector = (GainInfo.CrossoverFrequencySelectorType)value;
                foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
                {
                    var gainInfo = hi.GainInfo;
                    // For example, with High at selector 3 a request for Low 5 fails the <= test
                    // and is not written, while Low 2 passes; both Off is accepted through the
                    // first branch.
                    var crossoverFrequencyLowSelector = (GainInfo.CrossoverFrequencySelectorType)value;
                    // FW doesn't permit that Low > High, 
                    // only exception is if Low & High are both 'off' (value = 0)
                    if ((gainInfo.CrossoverFrequencyHighSelector == GainInfo.CrossoverFrequencySelectorType.Off) &&
                        (crossoverFrequencyLowSelector == GainInfo.CrossoverFrequencySelectorType.Off))
                    {
                        gainInfo.CrossoverFrequencyLowSelector = crossoverFrequencyLowSelector;
                        hi.GainInfo = gainInfo;
                    }
                    else if (crossoverFrequencyLowSelector <= gainInfo.CrossoverFrequencyHighSelector)
                    {
                        gainInfo.CrossoverFrequencyLowSelector = crossoverFrequencyLowSelector;
                        hi.GainInfo = gainInfo;
                    }
                    else
                    {
                        // Raising the change without storing anything makes the bound control read
                        // the getter again, so the rejected selection is redrawn from the current
                        // GainInfo.
                        this.RaisePropertyChanged(()=>CrossoverFrequencyLowSelector);
                    }
                }
            }
        }

        public int CrossoverFrequencyHighSelector
        {
            get 
            {
                return (int)GainInfo.CrossoverFrequencyHighSelector;
            }
            set
            {
                GainInfo.CrossoverFrequencyHighSelector = (GainInfo.CrossoverFrequencySelectorType)value;
                foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
                {
                    var gainInfo = hi.GainInfo;
                    // Mirror of the Low setter: for example, with Low at 4 a request for High 2
                    // fails the >= test and is not written, while High 4 or higher is stored.
                    var crossoverFrequencyHighSelector = (GainInfo.CrossoverFrequencySelectorType)value;
                    // FW doesn't permit that High < Low, 
                    // only exception is if High & Low are both 'off' (value = 0)
                    if ((gainInfo.CrossoverFrequencyLowSelector == GainInfo.CrossoverFrequencySelectorType.Off) &&
                        (crossoverFrequencyHighSelector == GainInfo.CrossoverFrequencySelectorType.Off))
                    {
                        gainInfo.CrossoverFrequencyHighSelector = crossoverFrequencyHighSelector;
                        hi.GainInfo = gainInfo;
                    }
                    else if (crossoverFrequencyHighSelector >= gainInfo.CrossoverFrequencyLowSelector)
                    {
                        gainInfo.CrossoverFrequencyHighSelector = crossoverFrequencyHighSelector;
                        hi.GainInfo = gainInfo;
                    }
                    else
                    {
                        // Same refresh as in the Low setter, so the control shows the High value
                        // that is still in effect.
                        this.RaisePropertyChanged(() => CrossoverFrequencyHighSelector);
                    }
                }
            }
        }

        public bool GainAdjustmentAllowedHandles
        {
            get 
            {
                if (!hearingSystem.HearingSystemFullyConnected())
                    return false;
                
                IHearingInstrument hi = hearingSystem.GetConnectedHearingInstrument();
                return hi != null && hi.GainInfo.GainHandlesSupported; 
            }
        }

        /// <summary>
        /// Index into the handle list shared by the GainHandle getter and both handle slider
        /// handlers, which use it without a bounds check of their own.
        /// </summary>
        private int selectedGainHandleIndex;
        public int SelectedGainHandleIndex
        {
            get { return selectedGainHandleIndex; }
            set
            {
                // For example, with three handles, values 0 to 2 are stored; 3 or -1 are dropped,
                // and the notification below sends the control back to the stored index.
                if (GainInfo.GainHandles != null && value >= 0 && value < GainInfo.GainHandles.Count)
                {
                    selectedGainHandleIndex = value;
                    this.RaisePropertyChanged(() => SelectedGainHandleIndex);
                    // need to notify gainhandle to get new content
                    this.RaisePropertyChanged(() => GainHandle);
                }
                else
                {
                    this.RaisePropertyChanged(() => SelectedGainHandleIndex);
                }
            }
        }

        public BLE.HI.BaseTypes.GainHandle GainHandle
        {
            get 
            {
                if (!hearingSystem.HearingSystemFullyConnected())
                    return BLE.HI.BaseTypes.GainHandle.Default(); 

                IHearingInstrument hi = hearingSystem.GetConnectedHearingInstrument();
                // This is checked against a connected instrument's own handle list, because the
                // index was validated against the displayed GainInfo; any mismatch returns the
                // default handle.
                if (hi != null && hi.GainInfo.GainHandlesSupported
                    && selectedGainHandleIndex >= 0 && selectedGainHandleIndex < hi.GainInfo.GainHandles.Count)
                    return hi.GainInfo.GainHandles[selectedGainHandleIndex];

                return BLE.HI.BaseTypes.GainHandle.Default(); 
            }
        }

        public TestGainViewModel()
        {
            OnResetGainCommand = new MvxCommand(OnResetGain);
            OnBassSliderChangedCommand = new MvxCommand<float>(OnBassSliderChanged);
            OnMiddleSliderChangedCommand = new MvxCommand<float>(OnMiddleSliderChanged);
            OnTrebleSliderChangedCommand = new MvxCommand<float>(OnTrebleSliderChanged);
            OnGainHandleSoftSliderChangedCommand = new MvxCommand<float>(OnGainHandleSoftSliderChanged);
            OnGainHandleLoudSliderChangedCommand = new MvxCommand<float>(OnGainHandleLoudSliderChanged);

            
            // Resolves the hearing model from the MvvmCross container; its events and instruments
            // are shared with the rest of the app.
            hearingModel = Mvx.GetSingleton<IHearingModel>();
            hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;

            // Attaches to whatever system is current at construction; later replacements arrive
            // through OnCurrentHearingSystemChanged.
            AttachToHearingSystem(hearingModel.CurrentHearingSystem);
        }

        ~TestGainViewModel()
        {
            // Detaches from whatever system is current when the object is collected, which per the
            // ViewDestroy note only happens once its handlers are gone.
            DetachFromHearingSystem(hearingSystem);
        }

        /// <summary>
        /// The hearing model and the instruments outlive the page, so their handlers go with its
        /// view; until then they keep it reachable and the finalizer does not run.
        /// </summary>
        public override void ViewDestroy()
        {
            // The model-level handler is removed first so a system change cannot re-attach this
            // page after it has detached.
            hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
            DetachFromHearingSystem(hearingSystem);
            base.ViewDestroy();
        }

        private void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            // Detach before attach, so the old instruments stop notifying before the fields point
            // at the new ones.
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
        }

        private void HearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IHearingInstrument hi = sender as IHearingInstrument;
            // Only state, gain info and the remote fine-tuning flag trigger a refresh; other
            // instrument property changes are ignored.
            if (e.PropertyName == global::Common.PropertyUtility.GetPropertyName(() => hi.State)
                || e.PropertyName == global::Common.PropertyUtility.GetPropertyName(() => hi.GainInfo)
                || e.PropertyName == global::Common.PropertyUtility.GetPropertyName(() => hi.ApplyingRemoteFineTuningPackage))
            {
                // Each derived property is raised individually because all of them are computed
                // from instrument state and none holds a backing value of its own.
                this.RaisePropertyChanged(() => ResetGainAllowed);
                this.RaisePropertyChanged(() => GainInfo);
                this.RaisePropertyChanged(() => GainAdjustmentAllowedBassTreble);
                this.RaisePropertyChanged(() => GainAdjustmentAllowedMiddle);
                this.RaisePropertyChanged(() => GainAdjustmentAllowedCutoff);
                this.RaisePropertyChanged(() => CutoffFrequencySelector);
                this.RaisePropertyChanged(() => GainAdjustmentAllowedCrossover);
                this.RaisePropertyChanged(() => CrossoverFrequencyLowSelector);
                this.RaisePropertyChanged(() => CrossoverFrequencyHighSelector);
                this.RaisePropertyChanged(() => GainAdjustmentAllowedHandles);
                // Raised so the handle selector re-reads the stored index after the instrument's
                // handle list may have changed.
                this.RaisePropertyChanged(() => SelectedGainHandleIndex);
                this.RaisePropertyChanged(() => GainHandle);
            }
        }

        private void OnResetGain()
        {
            // Each connected instrument resets its own GainInfo and gets it back through the
            // setter; disconnected instruments are skipped.
            foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
            {
                var gainInfo = hi.GainInfo;
                gainInfo.Reset();
                hi.GainInfo = gainInfo;
            }
        }

        private void OnBassSliderChanged(float value)
        {
            foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
            {
                var gainInfo = hi.GainInfo;
                // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 becomes
                // 2, 3.5 becomes 4 and 3.6 becomes 4.
                gainInfo.Bass = Convert.ToInt32(value);
                hi.GainInfo = gainInfo;
            }
        }

        private void OnMiddleSliderChanged(float value)
        {
            foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
            {
                var gainInfo = hi.GainInfo;
                gainInfo.Middle = Convert.ToInt32(value);
                hi.GainInfo = gainInfo;
            }
        }

        private void OnTrebleSliderChanged(float value)
        {
            foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
            {
                var gainInfo = hi.GainInfo;
                gainInfo.Treble = Convert.ToInt32(value);
                hi.GainInfo = gainInfo;
            }
        }

        /// <summary>
        /// Changes only the soft offset of the handle at selectedGainHandleIndex and writes the
        /// handle back with SetGainHandle before assigning the whole GainInfo back to the
        /// instrument.
        /// </summary>
        private void OnGainHandleSoftSliderChanged(float value)
        {
            foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
            {
                var gainInfo = hi.GainInfo;

                var gainHandle = gainInfo.GainHandles[selectedGainHandleIndex];
                // Rounded as for the band sliders, then narrowed to sbyte; for example 12.6
                // becomes 13 and is stored as 13.
                gainHandle.SoftOffset = (sbyte)Convert.ToInt32(value);
                gainInfo.SetGainHandle(selectedGainHandleIndex, gainHandle);

                hi.GainInfo = gainInfo;
            }
        }

        /// <summary>
        /// Same flow as the soft handler, changing only the loud offset of the selected handle on
        /// each connected instrument.
        /// </summary>
        private void OnGainHandleLoudSliderChanged(float value)
        {
            foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
            {
                var gainInfo = hi.GainInfo;

                var gainHandle = gainInfo.GainHandles[selectedGainHandleIndex];
                // The rounded value is narrowed to sbyte as for the soft offset, so -7.4 is stored
                // as -7.
                gainHandle.LoudOffset = (sbyte)Convert.ToInt32(value);
                gainInfo.SetGainHandle(selectedGainHandleIndex, gainHandle);

                hi.GainInfo = gainInfo;
            }
        }
    }
}
