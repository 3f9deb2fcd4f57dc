/*
 * Exposes the enabled state and current value name of sound enhancer and tinnitus manager features
 * on the current hearing system, along with commands that reset those features or step one to its
 * next value. The constructor gets the hearing model singleton, subscribes to hearing system
 * changes, and attaches to the current system. Attaching stores the system and both instruments in
 * fields and hooks instrument property events and program feature events. Each relevant event
 * raises change notifications for every property, so the bound getters query the model again each
 * time instead of caching values. ViewDestroy and the finalizer unhook these handlers again.
 */
using Common;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using System;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Linq;
using Model;
using Xamarin.Essentials;

namespace Gandalf.ViewModels
{
    public class TestAdvancedFeaturesViewModel : MvxViewModel
    {
        /// <summary>
        /// Kept so ViewDestroy can unsubscribe from CurrentHearingSystemChanged on the same model
        /// that was subscribed in the constructor.
        /// </summary>
        IHearingModel hearingModel;
        IHearingSystem hearingSystem;
        /// <summary>
        /// Set together with hearingSystem in AttachToHearingSystem and replaced whenever the
        /// current system changes; the helpers below compare these two instruments' states and
        /// selected program indexes.
        /// </summary>
        IHearingInstrument hiLeft, hiRight;

        /// <summary>
        /// Each command is built in the constructor with only an execute action, so when it may run
        /// is exposed separately through the matching Allowed property.
        /// </summary>
        public MvxCommand OnResetSoundEnhancerCommand { get; private set; }
        public MvxCommand OnModifySoundEnhancerPNRCommand { get; private set; }
        public MvxCommand OnModifySoundEnhancerBeamwidthLevelCommand { get; private set; }
        public MvxCommand OnModifySoundEnhancerBandsplitLevelCommand { get; private set; }
        public MvxCommand OnModifySoundEnhancerSpeechFocusCommand { get; private set; }
        public MvxCommand OnModifySoundEnhancerWindNoiseReductionCommand { get; private set; }
        public MvxCommand OnResetTinnitusManagerCommand { get; private set; }
        public MvxCommand OnModifyTinnitusManagerAmplitudeModulationCommand { get; private  set; }
        public MvxCommand OnModifyTinnitusManagerHighpassCutoffFrequencyCommand { get; private set; }
        public MvxCommand OnModifyTinnitusManagerLowpassCutoffFrequencyCommand { get; private set; }
        public MvxCommand OnModifyTinnitusManagerNatucyveZosUnifiedCommand { get; private set; }

        /// <summary>
        /// Returns true only when an instrument is connected and the predicate holds for its
        /// selected program. With no connected instrument it returns false without calling the
        /// predicate.
        /// </summary>
        private bool EvaluateSelectedProgram(Func<IProgram, bool> predicate)
        {
            IHearingInstrument connectedHearingInstrument = hearingSystem.GetConnectedHearingInstrument();
            if (connectedHearingInstrument != null)
            {
                IProgram selectedProgram = connectedHearingInstrument.GetSelectedProgram();
                if (predicate(selectedProgram))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the system is fully connected, the selected program on the given side
        /// reports a value name for the feature, and, in an Internal_Binaural configuration, both
        /// instruments sit on the same program index. For example, binaural with left on program 2
        /// and right on program 3 gives false for every feature.
        /// </summary>
        private bool IsFeatureEnabled(string featureName, HearingInstrumentSide side)
        {
            if (hearingSystem.HearingSystemFullyConnected())
            {
                if ((hearingSystem.GetHearingSystemConfiguration() != HearingSystemConfiguration.Internal_Binaural) ||
                    (hiLeft.SelectedProgramIndex == hiRight.SelectedProgramIndex))
                {
                    IHearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side);
                    IProgram program = hi.GetSelectedProgram();
                    // A null value name means the program does not have this feature.
                    string featureValueName = program.GetCurrentFeatureValueNameForFeatureWithName(featureName);
                    if (featureValueName != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the side of the instrument that GetConnectedHearingInstrument returns, and gives
        /// false when that call returns null.
        /// </summary>
        private bool IsFeatureEnabled(string featureName)
        {
            IHearingInstrument hi = hearingSystem.GetConnectedHearingInstrument();

            if (hi != null)
            {
                return IsFeatureEnabled(featureName, hi.Side);
            }

            return false;
        }

        /// <summary>
        /// Falls back to "N/A" in every case where no value name can be read. The binaural program
        /// check is looser than in IsFeatureEnabled because a mismatch only counts when both
        /// instruments are connected. For example, in binaural mode with left connected on program
        /// 1 and right not connected on program 4, the left value is still shown.
        /// </summary>
        private string GetCurrentFeatureValueNameForFeature(string featureName, HearingInstrumentSide side)
        {
            HearingSystemConfiguration config = hearingSystem.GetHearingSystemConfiguration();
            if (config != HearingSystemConfiguration.None)
            {
                if ((config != HearingSystemConfiguration.Internal_Binaural) ||
                    (hiLeft.State != HearingInstrumentState.Connected) || (hiRight.State != HearingInstrumentState.Connected) ||
                    (hiLeft.SelectedProgramIndex == hiRight.SelectedProgramIndex))
                {
                    IHearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side);
                    // An instrument in state None is skipped, so no selected program is read from
                    // it.
                    if (hi.State != HearingInstrumentState.None)
                    {
                        IProgram program = hi.GetSelectedProgram();
                        string featureValueName = program.GetCurrentFeatureValueNameForFeatureWithName(featureName);
                        if (featureValueName != null)
                        {
                            return featureValueName;
                        }
                    }
                }
            }

            return "N/A";
        }

        /// <summary>
        /// Picks the instrument from GetHearingInstrumentWithBestAvailableState rather than the
        /// connected one. Because IsFeatureEnabled needs a fully connected system, a value name can
        /// appear here while the matching enabled flag is false.
        /// </summary>
        private string GetCurrentFeatureValueNameForFeature(string featureName)
        {
            IHearingInstrument hi = hearingSystem.GetHearingInstrumentWithBestAvailableState();
            if (hi.State != HearingInstrumentState.None)
            {
                return GetCurrentFeatureValueNameForFeature(featureName, hi.Side);
            }

            return "N/A";
        }

        /// <summary>
        /// Enabled only if the connected instrument's selected program reports changed sound
        /// enhancer features; only that one instrument's program is checked, although the reset
        /// applies to every connected instrument.
        /// </summary>
        public bool ResetSoundEnhancerAllowed
        {
            get
            {
                return EvaluateSelectedProgram(p => p.AnyChangedSoundEnhancerFeatures());
            }
        }

        /// <summary>
        /// The label flag and ModifySoundEnhancerPNRAllowed run the same check, and the feature
        /// name string must match the one passed by OnModifySoundEnhancerPNR.
        /// </summary>
        public bool SoundEnhancerPNRValueLabelEnabled
        {
            get
            {
                return IsFeatureEnabled("Pnr.Mode");
            }
        }

        public string SoundEnhancerPNRCurrentValue
        {
            get
            {
                return GetCurrentFeatureValueNameForFeature("Pnr.Mode");
            }
        }

        public bool ModifySoundEnhancerPNRAllowed
        {
            get
            {
                return IsFeatureEnabled("Pnr.Mode");
            }
        }

        /// <summary>
        /// Like the other feature triples, the label flag, current value and modify flag differ
        /// only in whether IsFeatureEnabled or GetCurrentFeatureValueNameForFeature is called with
        /// the shared feature name.
        /// </summary>
        public bool SoundEnhancerBeamwidthLevelValueLabelEnabled
        {
            get
            {
                return IsFeatureEnabled("Directionality.BeamwidthLevel");
            }
        }

        public string SoundEnhancerBeamwidthLevelCurrentValue
        {
            get
            {
                return GetCurrentFeatureValueNameForFeature("Directionality.BeamwidthLevel");
            }
        }

        public bool ModifySoundEnhancerBeamwidthLevelAllowed
        {
            get
            {
                return IsFeatureEnabled("Directionality.BeamwidthLevel");
            }
        }

        public bool SoundEnhancerBandsplitLevelValueLabelEnabled
        {
            get
            {
                return IsFeatureEnabled("Directionality.BandsplitLevel");
            }
        }

        public string SoundEnhancerBandsplitLevelCurrentValue
        {
            get
            {
                return GetCurrentFeatureValueNameForFeature("Directionality.BandsplitLevel");
            }
        }

        public bool ModifySoundEnhancerBandsplitLevelAllowed
        {
            get
            {
                return IsFeatureEnabled("Directionality.BandsplitLevel");
            }
        }

        public bool SoundEnhancerSpeechFocusValueLabelEnabled
        {
            get
            {
                return IsFeatureEnabled("Speech.Focus");
            }
        }

        public string SoundEnhancerSpeechFocusCurrentValue
        {
            get
            {
                return GetCurrentFeatureValueNameForFeature("Speech.Focus");
            }
        }

        public bool ModifySoundEnhancerSpeechFocusAllowed
        {
            get
            {
                return IsFeatureEnabled("Speech.Focus");
            }
        }

        public bool SoundEnhancerWindNoiseReductionValueLabelEnabled
        {
            get
            {
                return IsFeatureEnabled("WindNoiseReduction");
            }
        }

        public string SoundEnhancerWindNoiseReductionCurrentValue
        {
            get
            {
                return GetCurrentFeatureValueNameForFeature("WindNoiseReduction");
            }
        }

        public bool ModifySoundEnhancerWindNoiseReductionAllowed
        {
            get
            {
                return IsFeatureEnabled("WindNoiseReduction");
            }
        }

        /// <summary>
        /// Mirrors ResetSoundEnhancerAllowed but asks about changed tinnitus manager features.
        /// </summary>
        public bool ResetTinnitusManagerAllowed
        {
            get
            {
                return EvaluateSelectedProgram(p => p.AnyChangedTinnitusManagerFeatures());
            }
        }

        public bool TinnitusManagerAmplitudeModulationValueLabelEnabled
        {
            get
            {
                return IsFeatureEnabled("Tsg.AmplitudeModulationAttenuation");
            }
        }

        public string TinnitusManagerAmplitudeModulationCurrentValue
        {
            get
            {
                return GetCurrentFeatureValueNameForFeature("Tsg.AmplitudeModulationAttenuation");
            }
        }

        public bool ModifyTinnitusManagerAmplitudeModulationAllowed
        {
            get
            {
                return IsFeatureEnabled("Tsg.AmplitudeModulationAttenuation");
            }
        }

        public bool TinnitusManagerHighpassCutoffFrequencyValueLabelEnabled
        {
            get
            {
                return IsFeatureEnabled("Tsg.HighpassCutoffFrequency");
            }
        }

        public string TinnitusManagerHighpassCutoffFrequencyCurrentValue
        {
            get
            {
                return GetCurrentFeatureValueNameForFeature("Tsg.HighpassCutoffFrequency");
            }
        }

        public bool ModifyTinnitusManagerHighpassCutoffFrequencyAllowed
        {
            get
            {
                return IsFeatureEnabled("Tsg.HighpassCutoffFrequency");
            }
        }


        public bool TinnitusManagerLowpassCutoffFrequencyValueLabelEnabled
        {
            get
            {
                return IsFeatureEnabled("Tsg.LowpassCutoffFrequency");
            }
        }

        public string TinnitusManagerLowpassCutoffFrequencyCurrentValue
        {
            get
            {
                return GetCurrentFeatureValueNameForFeature("Tsg.LowpassCutoffFrequency");
            }
        }

        public bool ModifyTinnitusManagerLowpassCutoffFrequencyAllowed
        {
            get
            {
                return IsFeatureEnabled("Tsg.LowpassCutoffFrequency");
            }
        }

        /// <summary>
        /// These per-side properties pass an explicit side instead of taking it from the connected
        /// instrument, so left and right can be shown separately; both still require full
        /// connection and, in binaural mode, matching program indexes.
        /// </summary>
        public bool TinnitusManagerNatucyveZosLeftValueLabelEnabled
        {
            get
            {
                return IsFeatureEnabled("Tsg.NaturalSound", HearingInstrumentSide.Left);
            }
        }

        public bool TinnitusManagerNatucyveZosRightValueLabelEnabled
        {
            get
            {
                return IsFeatureEnabled("Tsg.NaturalSound", HearingInstrumentSide.Right);
            }
        }

        public string TinnitusManagerNatucyveZosLeftCurrentValue
        {
            get
            {
                return GetCurrentFeatureValueNameForFeature("Tsg.NaturalSound", HearingInstrumentSide.Left);
            }
        }

        public string TinnitusManagerNatucyveZosRightCurrentValue
        {
            get
            {
                return GetCurrentFeatureValueNameForFeature("Tsg.NaturalSound", HearingInstrumentSide.Right);
            }
        }

        /// <summary>
        /// Checks the "Tsg.NaturalSound.Unified" feature rather than the per-side
        /// "Tsg.NaturalSound" name used by the labels; the unified modify command uses the same
        /// name.
        /// </summary>
        public bool ModifyTinnitusManagerNatucyveZosUnifiedAllowed
        {
            get
            {
                return IsFeatureEnabled("Tsg.NaturalSound.Unified");
            }
        }

        /// <summary>
        /// The fields are set before subscribing, because the handlers and getters read them.
        /// Handlers are attached to every program in AllPrograms on both sides, not just the
        /// selected ones, so switching programs needs no new subscription. The final notification
        /// refreshes every binding against the new system.
        /// </summary>
        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            hearingSystem = newHearingSystem;
            hiLeft = hearingSystem.HILeft;
            hiRight = hearingSystem.HIRight;

            hiLeft.PropertyChanged += HearingInstrumentPropertyChanged;
            foreach(IProgram p in hiLeft.AllPrograms)
            {
                p.DefaultFeatureValuesChanged += ProgramOnDefaultFeatureValuesChanged;
                p.CurrentFeatureValuesChanged += ProgramOnCurrentFeatureValuesChanged;
            }

            hiRight.PropertyChanged += HearingInstrumentPropertyChanged;
            foreach(IProgram p in hiRight.AllPrograms)
            {
                p.DefaultFeatureValuesChanged += ProgramOnDefaultFeatureValuesChanged;
                p.CurrentFeatureValuesChanged += ProgramOnCurrentFeatureValuesChanged;
            }

            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Works from the passed system's own HILeft and HIRight rather than the fields. During a
        /// system change this unhooks the old instruments before AttachToHearingSystem overwrites
        /// the fields; the fields themselves are left unchanged.
        /// </summary>
        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= HearingInstrumentPropertyChanged;
            foreach(IProgram p in oldHearingSystem.HILeft.AllPrograms)
            {
                p.DefaultFeatureValuesChanged -= ProgramOnDefaultFeatureValuesChanged;
                p.CurrentFeatureValuesChanged -= ProgramOnCurrentFeatureValuesChanged;
            }

            oldHearingSystem.HIRight.PropertyChanged -= HearingInstrumentPropertyChanged;
            foreach(IProgram p in oldHearingSystem.HIRight.AllPrograms)
            {
                p.DefaultFeatureValuesChanged -= ProgramOnDefaultFeatureValuesChanged;
                p.CurrentFeatureValuesChanged -= ProgramOnCurrentFeatureValuesChanged;
            }
        }

        /// <summary>
        /// Commands are created before attaching, because AttachToHearingSystem raises
        /// notifications for all properties, which can make bindings read the command properties.
        /// </summary>
        public TestAdvancedFeaturesViewModel()
        {
            OnResetSoundEnhancerCommand = new MvxCommand(OnResetSoundEnhancer);
            OnModifySoundEnhancerPNRCommand = new MvxCommand(OnModifySoundEnhancerPNR);
            OnModifySoundEnhancerBeamwidthLevelCommand = new MvxCommand(OnModifySoundEnhancerBeamwidthLevel);
            OnModifySoundEnhancerBandsplitLevelCommand = new MvxCommand(OnModifySoundEnhancerBandsplitLevel);
            OnModifySoundEnhancerSpeechFocusCommand = new MvxCommand(OnModifySoundEnhancerSpeechFocus);
            OnModifySoundEnhancerWindNoiseReductionCommand = new MvxCommand(OnModifySoundEnhancerWindNoiseReduction);
            OnResetTinnitusManagerCommand = new MvxCommand(OnResetTinnitusManager);
            OnModifyTinnitusManagerAmplitudeModulationCommand = new MvxCommand(OnModifyTinnitusManagerAmplitudeModulation);
            OnModifyTinnitusManagerHighpassCutoffFrequencyCommand = new MvxCommand(OnModifyTinnitusManagerHighpassCutoffFrequency);
            OnModifyTinnitusManagerLowpassCutoffFrequencyCommand = new MvxCommand(OnModifyTinnitusManagerLowpassCutoffFrequency);
            OnModifyTinnitusManagerNatucyveZosUnifiedCommand = new MvxCommand(OnModifyTinnitusManagerNatucyveZosUnified);

            hearingModel = Mvx.GetSingleton<IHearingModel>();
            hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;

            AttachToHearingSystem(hearingModel.CurrentHearingSystem);
        }


        /// <summary>
        /// Unhooks the handlers from whichever system the fields hold when the object is finalized.
        /// </summary>
        ~TestAdvancedFeaturesViewModel()
        {
            DetachFromHearingSystem(hearingSystem);
        }

        /// <summary>
        /// Detaching first stops events from the old system from triggering refreshes once the
        /// fields point at the new system.
        /// </summary>
        private void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
        }

        /// <summary>
        /// Removes the model subscription and all instrument and program subscriptions before the
        /// base teardown, so these handlers no longer reach this view model.
        /// </summary>
        public override void ViewDestroy()
        {
            hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
            DetachFromHearingSystem(hearingSystem);
            base.ViewDestroy();
        }
        

    // Handle property change notifications from hearing instruments

    void HearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to State, SelectedProgramIndex or ApplyingRemoteFineTuningPackage
            // trigger a refresh, with names compared through PropertyUtility; other property names
            // are ignored.
            IHearingInstrument hi = sender as IHearingInstrument;
            if ((e.PropertyName == PropertyUtility.GetPropertyName(() => hi.State)) ||
                (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.SelectedProgramIndex)) ||
                (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.ApplyingRemoteFineTuningPackage)))
            {
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// A change of default feature values in any subscribed program, selected or not, refreshes
        /// every property.
        /// </summary>
        private void ProgramOnDefaultFeatureValuesChanged()
        {
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Current value changes, including those caused by this class's own reset and modify
        /// commands, come back here and refresh the bound values.
        /// </summary>
        private void ProgramOnCurrentFeatureValuesChanged()
        {
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Resets the selected program on each connected instrument, so in binaural mode both sides
        /// are reset together, unlike the Allowed check, which looks at one instrument.
        /// </summary>
        private void ResetSoundEnhancer()
        {
            foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
            {
                IProgram selectedProgram = hi.GetSelectedProgram();
                selectedProgram.ResetSoundEnhancerFeatures(true);
            }
        }

        private void ResetTinnitusManager()
        {
            foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
            {
                IProgram selectedProgram = hi.GetSelectedProgram();
                selectedProgram.ResetTinnitusManagerFeatures(true);
            }
        }

        /// <summary>
        /// Reads the feature descriptor and the current value index from one connected instrument's
        /// selected program, then writes the next index to the selected program of every connected
        /// instrument. In a connected pair, both sides therefore end up on the same index, taken
        /// from the first instrument.
        /// </summary>
        private void ModifyFeatureWithName(string featureName)
        {
            IProgram program = hearingSystem.GetConnectedHearingInstrument().GetSelectedProgram();
            FeatureDescriptor descriptor = program.GetFeatureDescriptorForFeatureWithName(featureName);
            // A null descriptor means the program has no such feature, and the command then does
            // nothing.
            if (descriptor != null)
            {
                int currentIndex = program.GetIndexOfCurrentFeatureValueForFeatureWithName(featureName);
                // An index of -1 means no current value was found, and nothing is written.
                if (currentIndex != -1)
                {
                    // Wraps around to the first value. For example, with 3 value descriptors and a
                    // current index of 2, (2 + 1) % 3 gives 0.
                    currentIndex = (currentIndex + 1) % descriptor.FeatureValueDescriptors.Count;
                    foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
                    {
                        IProgram selectedProgram = hi.GetSelectedProgram();
                        selectedProgram.SetCurrentFeatureValueToFeatureValueWithIndex(featureName, currentIndex, true);
                    }
                }
            }
        }

        /// <summary>
        /// The command handlers only forward to the reset helpers or to ModifyFeatureWithName with
        /// a fixed feature name, which must match the name used by the corresponding getters.
        /// </summary>
        private void OnResetSoundEnhancer()
        {
            ResetSoundEnhancer();
        }

        private void OnModifySoundEnhancerPNR()
        {
            ModifyFeatureWithName("Pnr.Mode");
        }

        private void OnModifySoundEnhancerBeamwidthLevel()
        {
            ModifyFeatureWithName("Directionality.BeamwidthLevel");
        }

        private void OnModifySoundEnhancerBandsplitLevel()
        {
            ModifyFeatureWithName("Directionality.BandsplitLevel");
        }

        private void OnModifySoundEnhancerSpeechFocus()
        {
            ModifyFeatureWithName("Speech.Focus");
        }

        private void OnModifySoundEnhancerWindNoiseReduction()
        {
            ModifyFeatureWithName("WindNoiseReduction");
        }

        /// <summary>
        /// Same pattern as OnResetSoundEnhancer, applied to tinnitus manager features on every
        /// connected instrument.
        /// </summary>
        private void OnResetTinnitusManager()
        {
            ResetTinnitusManager();
        }

        private void OnModifyTinnitusManagerAmplitudeModulation()
        {
            ModifyFeatureWithName("Tsg.AmplitudeModulationAttenuation");
        }

        private void OnModifyTinnitusManagerHighpassCutoffFrequency()
        {
            ModifyFeatureWithName("Tsg.HighpassCutoffFrequency");
        }

        private void OnModifyTinnitusManagerLowpassCutoffFrequency()
        {
            ModifyFeatureWithName("Tsg.LowpassCutoffFrequency");
        }

        /// <summary>
        /// Steps the unified feature name, not the per-side one, so both connected instruments
        /// receive the same next index.
        /// </summary>
        private void OnModifyTinnitusManagerNatucyveZosUnified()
        {
            ModifyFeatureWithName("Tsg.NaturalSound.Unified");
        }
    }
}
