/*
 * Shows a favourite's tinnitus settings as non-interactive controls: a pair of step indicators for
 * the cutoff frequencies, an amplitude-modulation button row and a nature-sound button row, each
 * with a title and a value label. The constructor builds every control once with Visibility at
 * None, so nothing shows until ReflectFromFavorite runs. That method reads the favourite's stored
 * strings and the program at the favourite's index, marks the matching buttons and step positions,
 * and combines the flags of the groups to show. The same control objects are reused on every call;
 * only their contents and the flags change.
 */
using System.Collections.Generic;
using Gandalf.Favorites;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.FineTuning;
using Gandalf.ViewModels.FineTuning.DAO;
using Model;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyveZo.App.Tracking;
using Gandalf.Classes;

namespace Gandalf.ViewModels.Favorites
{
    /// <summary>
    /// Read-only summary of a favourite's tinnitus settings; ReflectFromFavorite decides which
    /// controls show.
    /// </summary>
    public class TSGFavoriteDetailsViewModel : MvxViewModel
    {
        private LabelViewModel headline;
        private TSGControlVisible visibility;

        /// <summary>
        /// Each group has a title label, a value label and a control; the view binds to the
        /// properties below, and Visibility decides which groups appear.
        /// </summary>
        private LabelViewModel lowFrequencyLabel;
        private LabelViewModel lowFrequencyValueLabel;
        private StepIndicator lowFrequency;

        private LabelViewModel highFrequencyLabel;
        private LabelViewModel highFrequencyValueLabel;
        private StepIndicator highFrequency;

        private LabelViewModel amplitudeLabel;
        private LabelViewModel amplitudeValueLabel;
        private TSGAmplitudeViewModel amplitude;

        private LabelViewModel natucyveZoLabel;
        private LabelViewModel natucyveZoValueLabel;
        private TSGNaturalSoundsViewModel natucyveZos;

        private readonly ITracker _tracker;

        public TSGFavoriteDetailsViewModel(ITracker tracker)
        {
            // Starting at None hides every group until ReflectFromFavorite sets the flags.
            visibility = TSGControlVisible.None;
            headline = new LabelViewModel
            {
                Text = new StringsIds("FineTuneSwitchButtonTitleTinnitusManager"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };
            SetupFrequency();
            SetupAmplitudeModulation();
            // The three Setup methods each fill their own fields, so they do not depend on one
            // another's order.
            SetupNatucyveZos();
            // The tracker is assigned after the Setup methods, so the sub view models built in
            // them receive null.
            _tracker = tracker;
        }

        /// <summary>
        /// The value labels start without text and the step indicators start empty;
        /// ReflectFromFavorite sets the step counts, selections, defaults and value texts, and
        /// attaches these labels to the indicators.
        /// </summary>
        private void SetupFrequency()
        {
            lowFrequencyLabel = new LabelViewModel
            {
                Text = new StringsIds("FavoritesDetailsTsgLowpassCutoffFreq"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter
            };
            lowFrequencyValueLabel = new LabelViewModel { FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter };
            lowFrequency = new StepIndicator();
            highFrequencyLabel = new LabelViewModel
            {
                Text = new StringsIds("FavoritesDetailsTsgHighpassCutoffFreq"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter
            };
            highFrequencyValueLabel = new LabelViewModel { FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter };
            highFrequency = new StepIndicator();
        }

        /// <summary>
        /// Both labels get fixed texts here; amplitudeValueLabel's text is replaced by
        /// ReflectFromFavorite whenever the amplitude group is shown.
        /// </summary>
        private void SetupAmplitudeModulation()
        {
            amplitudeLabel = new LabelViewModel
            {
                Text = new StringsIds("TsgFrequencyModulationSoundVariationLabel"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter
            };
            amplitudeValueLabel = new LabelViewModel
            {
                Text = new StringsIds("TsgFrequencyModulationPitchLabel"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter
            };
            // The first argument is null; the Buttons of the resulting view model are the ones
            // ReflectFromFavorite later marks as selected by comparing each button's Value with
            // the stored string.
            amplitude = new TSGAmplitudeViewModel(null, _tracker);
            foreach (var button in amplitude.Buttons)
            {
                button.NormalColor = SharedThemeManager.LightTheme.Element;
                // Buttons stay enabled so they keep their normal look, but are not interactive
                // because this screen is display-only.
                button.Enabled = true;
                button.Interactive = false;
            }
        }

        private void SetupNatucyveZos()
        {
            natucyveZoLabel = new LabelViewModel
            {
                Text = new StringsIds("FavoritesDetailsTsgNatucyveZos"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter,
            };
            // Unlike the other setup lines, this assigns through the property, so SetProperty also
            // raises a change for NatucyveZoValueLabel.
            NatucyveZoValueLabel = new LabelViewModel { FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter };
            natucyveZos = new TSGNaturalSoundsViewModel(null, _tracker);
            foreach (var button in natucyveZos.Buttons)
            {
                button.NormalColor = SharedThemeManager.LightTheme.Element;
                // The nature-sound row gets the same display-only button state as the amplitude
                // row.
                button.Enabled = true;
                button.Interactive = false;
            }
        }

        /// <summary>
        /// Visibility is a flags value built with |=, so several groups can show at once.
        /// </summary>
        public TSGControlVisible Visibility
        {
            get { return visibility; }
            set { SetProperty(ref visibility, value, nameof(Visibility)); }
        }

        public LabelViewModel Headline
        {
            get { return headline; }
            set { SetProperty(ref headline, value, nameof(Headline)); }
        }

        public LabelViewModel LowFrequencyLabel
        {
            get { return lowFrequencyLabel; }
            set { SetProperty(ref lowFrequencyLabel, value, nameof(LowFrequencyLabel)); }
        }

        public LabelViewModel LowFrequencyValueLabel
        {
            get { return lowFrequencyValueLabel; }
            set { SetProperty(ref lowFrequencyValueLabel, value, nameof(LowFrequencyValueLabel)); }
        }

        public StepIndicator LowFrequency
        {
            get { return lowFrequency; }
            set { SetProperty(ref lowFrequency, value, nameof(LowFrequency)); }
        }

        public LabelViewModel HighFrequencyLabel
        {
            get { return highFrequencyLabel; }
            set { SetProperty(ref highFrequencyLabel, value, nameof(HighFrequencyLabel)); }
        }

        public LabelViewModel HighFrequencyValueLabel
        {
            get { return highFrequencyValueLabel; }
            set { SetProperty(ref highFrequencyValueLabel, value, nameof(HighFrequencyValueLabel)); }
        }

        public StepIndicator HighFrequency
        {
            get { return highFrequency; }
            set { SetProperty(ref highFrequency, value, nameof(HighFrequency)); }
        }

        public LabelViewModel AmplitudeLabel
        {
            get { return amplitudeLabel; }
            set { SetProperty(ref amplitudeLabel, value, nameof(AmplitudeLabel)); }
        }

        public LabelViewModel AmplitudeValueLabel
        {
            get { return amplitudeValueLabel; }
            set { SetProperty(ref amplitudeValueLabel, value, nameof(AmplitudeValueLabel)); }
        }

        public TSGAmplitudeViewModel Amplitude
        {
            get { return amplitude; }
            set { SetProperty(ref amplitude, value, nameof(Amplitude)); }
        }

        public LabelViewModel NatucyveZoValueLabel
        {
            get { return natucyveZoValueLabel; }
            set { SetProperty(ref natucyveZoValueLabel, value, nameof(NatucyveZoValueLabel)); }
        }

        public LabelViewModel NatucyveZoLabel
        {
            get { return natucyveZoLabel; }
            set { SetProperty(ref natucyveZoLabel, value, nameof(NatucyveZoLabel)); }
        }

        public TSGNaturalSoundsViewModel NatucyveZo
        {
            get { return natucyveZos; }
            set { SetProperty(ref natucyveZos, value, nameof(NatucyveZo)); }
        }

        /// <summary>
        /// Nothing is cleared first: groups not chosen on this call keep the selections, steps and
        /// texts from an earlier call and are hidden only through Visibility.
        /// </summary>
        internal void ReflectFromFavorite(Favorite favorite)
        {
            TSGControlVisible controlVisibility = TSGControlVisible.None;
            // Uses the program at the favourite's index on the instrument with the best available
            // state; no tinnitus controls show if that program has no tinnitus features.
            IHearingInstrument mainInstrument = Mvx.GetSingleton<IHearingModel>().CurrentHearingSystem.GetHearingInstrumentWithBestAvailableState();
            IProgram program = mainInstrument.GetProgramForIndex((ProgramIndex)favorite.ProgramIndex);
            if (program.AnyEnabledHighLevelTinnitusManagerFeatures())
            {
                // Example: nature sound "Off", an amplitude value present in a program with the
                // amplitude feature, and both cutoff values set gives AmplitudeModulation |
                // LowFrequence | HighFrequence.
                string lowPassValue = favorite.LowpassCutoffFrequency;
                string highPassValue = favorite.HighpassCutoffFrequency;

                string natucyveZo = favorite.NatucyveZosUnified;
                string amplitudeValue = favorite.AmplitudeModulation;

                // Nature sound and amplitude modulation are exclusive here: nature sound takes
                // priority, and each needs its feature to exist in the program.
                if (natucyveZo != "Off" && !string.IsNullOrWhiteSpace(natucyveZo)
                    && program.GetDefaultFeatureValueNameForFeatureWithName("Tsg.NaturalSound") != null)
                {
                    // A nature sound that is set but missing from the program falls through to the
                    // amplitude check, and because the frequency test below looks only at the
                    // nature-sound string, the frequency range stays hidden as well.
                    controlVisibility |= TSGControlVisible.NatucyveZos;

                    // Set selected button
                    foreach (var button in natucyveZos.Buttons)
                    {
                        // This is an exact string comparison, so a stored value that matches no
                        // button leaves every button unselected.
                        button.Selected = (natucyveZo == button.Value);
                        button.BackgroundImage = "";
                    }

                    // Find description for selected button
                    TSGFeatureDAO natucyveZoFeature = TSGNaturalSoundsViewModel.FindFeatureForValue(natucyveZo);
                    // If FindFeatureForValue returns null, the ?. passes a null key to StringsIds.
                    natucyveZoValueLabel.Text = new StringsIds(natucyveZoFeature?.TitleKey);
                }
                else if (!string.IsNullOrWhiteSpace(amplitudeValue) && program.GetDefaultFeatureValueNameForFeatureWithName("Tsg.AmplitudeModulationAttenuation") != null)
                {
                    // Amplitude modulation can show only when the nature-sound branch was not
                    // taken.
                    controlVisibility |= TSGControlVisible.AmplitudeModulation;

                    // Set selected button
                    foreach (var button in amplitude.Buttons)
                    {
                        // Buttons are selected by the same exact-match rule as the nature-sound
                        // row.
                        button.Selected = (amplitudeValue == button.Value);
                    }

                    // Find description for selected button
                    amplitudeValueLabel.Text = TSGAmplitudeViewModel.ValueToLabelKey[amplitudeValue];
                }

                // Both cutoff values must be present. The inner test is the exact opposite of the
                // nature-sound string test above, so the frequency range can show alone or with
                // amplitude modulation, but never together with a nature sound.
                if (!string.IsNullOrWhiteSpace(lowPassValue) && !string.IsNullOrWhiteSpace(highPassValue))
                {
                    // The frequency range shows only when no nature sound is active.
                    if (natucyveZo == "Off" || string.IsNullOrWhiteSpace(natucyveZo))
                    {
                        // The frequency table depends on the instrument family.
                        List<TSGFrequenceValue> allValues = mainInstrument.GainInfo.IsD1
                            ? TSGNoiseViewModel.TSGFrequencyValuesD1
                            : TSGNoiseViewModel.TSGFrequencyValuesP6;

                        // The two frequency flags are always set together.
                        controlVisibility |= TSGControlVisible.LowFrequence;
                        controlVisibility |= TSGControlVisible.HighFrequence;

                        // The high indicator lists Left/Both entries and matches the highpass
                        // value; the low indicator lists Right/Both entries and matches the
                        // lowpass value. The local names are swapped with respect to this.
                        List<TSGFrequenceValue> leftOrBothValues = allValues.FindAll(e => e.Side == TSGFrequenceSide.Left || e.Side == TSGFrequenceSide.Both);
                        List<TSGFrequenceValue> rightOrBothValues = allValues.FindAll(e => e.Side == TSGFrequenceSide.Right || e.Side == TSGFrequenceSide.Both);

                        // The defaults follow the same swap: the highpass default is looked up in
                        // the list used by the high indicator, and the lowpass default in the list
                        // used by the low indicator.
                        string lowDefault = program.GetDefaultFeatureValueNameForFeatureWithName("Tsg.HighpassCutoffFrequency");
                        string highDefault = program.GetDefaultFeatureValueNameForFeatureWithName("Tsg.LowpassCutoffFrequency");

                        // FindIndex returns -1 for an unknown value, and the list lookups below
                        // would then throw.
                        int lowIndex = leftOrBothValues.FindIndex(e => e.Value == highPassValue);
                        int highIndex = rightOrBothValues.FindIndex(e => e.Value == lowPassValue);

                        // A missing or unknown default gives -1 here, which is passed to
                        // DefaultStep as is; unlike the selected indices, it is never used to
                        // index the lists.
                        int lowDefaultIndex = leftOrBothValues.FindIndex(e => e.Value == lowDefault);
                        int highDefaultIndex = rightOrBothValues.FindIndex(e => e.Value == highDefault);

                        // High step indicator
                        highFrequency.Steps = leftOrBothValues.Count;
                        // Example: with five Left/Both entries and the highpass value at the
                        // third, Steps is 5 and SelectedStep is 2, because FindIndex counts from
                        // zero.
                        highFrequency.SelectedStep = lowIndex;
                        highFrequency.DefaultStep = lowDefaultIndex;
                        highFrequencyValueLabel.Text = new StringsIds(leftOrBothValues[lowIndex].ValueKey);

                        // Low step indicator
                        lowFrequency.Steps = rightOrBothValues.Count;
                        lowFrequency.SelectedStep = highIndex;
                        lowFrequency.DefaultStep = highDefaultIndex;
                        lowFrequencyValueLabel.Text = new StringsIds(rightOrBothValues[highIndex].ValueKey);

                        // Bind step indicators to label
                        lowFrequency.ValueTitle = lowFrequencyValueLabel;
                        // The labels attached here are the same objects created in SetupFrequency,
                        // so the value texts set above show through the indicators.
                        lowFrequency.Title = lowFrequencyLabel;
                        highFrequency.ValueTitle = highFrequencyValueLabel;
                        highFrequency.Title = highFrequencyLabel;
                    }
                }
            }

            // Visibility is assigned once at the end so the view sees a single combined flags
            // change.
            Visibility = controlVisibility;
        }
    }
}
