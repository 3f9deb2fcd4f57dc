/*
 * Builds and drives the row of amplitude buttons for the TSG noise. Static maps turn the value
 * names Off, Mild, Moderate and Strong into amplitude levels and label keys, and one button is
 * created per level, or a single Off button in on/off mode. A click runs SelectedButton, which
 * deselects the owner's natural-sound buttons, marks the chosen button, copies its amplitude into
 * owner.Noise, optionally writes the value to every hearing instrument and updates the owner's
 * labels, and then reports the choice to the tracker. The buttons are rebuilt whenever OnOffMode
 * changes.
 */
using Gandalf.Classes;
using Gandalf.ViewModels.FineTuning.DAO;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Model;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Gandalf.ViewModels.FineTuning
{
    public class TSGAmplitudeViewModel : TSGCommonViewModel
    {
        private readonly ITracker _tracker;

        /// <summary>
        /// Levels stored on the buttons and copied to owner.Noise.Amplitude on selection, rising
        /// from 0 for Off to 0.8 for Strong.
        /// </summary>
        public const float TsgAmplitudeOff = 0.0f;
        public const float TsgAmplitudeMild = 0.266f;
        public const float TsgAmplitudeModerate = 0.522f;
        public const float TsgAmplitudeStrong = 0.8f;

        /// <summary>
        /// Keyed by the value name that the buttons carry and that SelectedButton writes to the
        /// instruments. Create throws KeyNotFoundException for any name not listed here.
        /// </summary>
        public static readonly Dictionary<string, float> ValueToAmplitude = new Dictionary<string, float>
        {
            {"Off", TsgAmplitudeOff},
            {"Mild", TsgAmplitudeMild},
            {"Moderate", TsgAmplitudeModerate},
            {"Strong", TsgAmplitudeStrong}
        };

        public static readonly Dictionary<string, StringsIds> ValueToLabelKey = new Dictionary<string, StringsIds>
        {
            {"Off", new StringsIds("FavoritesDetailsTsgModulationValueOff")},
            {"Mild", new StringsIds("FavoritesDetailsTsgModulationValueMild")},
            {"Moderate", new StringsIds("FavoritesDetailsTsgModulationValueModerate")},
            {"Strong", new StringsIds("FavoritesDetailsTsgModulationValueStrong")}
        };

        private TSGViewModel owner;
        private bool onOffMode;
        private ObservableCollection<TSGAmplitudeButtonViewModel> buttons;

        private bool enabled = true;

        /// <summary>
        /// The buttons are built before _tracker is assigned. The tracker is read only inside the
        /// click command, which runs after construction. OnOffMode starts false, so four buttons
        /// are created.
        /// </summary>
        public TSGAmplitudeViewModel(TSGViewModel owner, ITracker tracker)
        {
            this.owner = owner;
            CreateAmplitureButtons();
            _tracker = tracker;
        }

        public static TSGAmplitudeDAO Create(string featureValueName)
        {
            return new TSGAmplitudeDAO
            {
                Value = featureValueName,
                Amplitude = ValueToAmplitude[featureValueName],
                Title = TSGCommonViewModel.AmplitudeModulationValueToTitle[featureValueName]
            };
        }

        /// <summary>
        /// Replaces the whole collection instead of clearing it, so bound views see a new Buttons
        /// value. Any earlier selection is dropped because new buttons start unselected.
        /// </summary>
        private void CreateAmplitureButtons()
        {
            Buttons = new ObservableCollection<TSGAmplitudeButtonViewModel>();
            if (OnOffMode)
            {
                var amplitudeOnObjects = new[]
                {
                    Create("Off")
                };
                foreach (var amplitudeOn in amplitudeOnObjects)
                {
                    Buttons.Add(CreateAmplitudeButton(amplitudeOn.Title, amplitudeOn.Amplitude, amplitudeOn.Value));
                }
                // Index 0 is the single Off button added just above. Only this mode sets an icon
                // name.
                Buttons[0].AmplitudeIconName = "icon_white_noise";
            }
            else
            {
                var amplitudeObjects = new[]
                {
                    Create("Off"),
                    Create("Mild"),
                    Create("Moderate"),
                    Create("Strong")
                };
                foreach (var amplitude in amplitudeObjects)
                {
                    Buttons.Add(CreateAmplitudeButton(amplitude.Title, amplitude.Amplitude, amplitude.Value));
                }
            }
        }

        public ObservableCollection<TSGAmplitudeButtonViewModel> Buttons
        {
            get { return buttons; }
            set { SetProperty(ref buttons, value); }
        }

        public bool OnOffMode
        {
            get { return onOffMode; }
            set
            {
                if (SetProperty(ref onOffMode, value))
                {
                    CreateAmplitureButtons();
                }
            }
        }

        /// <summary>
        /// Does nothing while disabled. With writeToHI false, the selection, noise amplitude and
        /// labels still change, but no hearing instrument is written.
        /// </summary>
        internal void SelectedButton(string value, bool writeToHI = true)
        {
            if (!Enabled)
            {
                return;
            }
            // Choosing an amplitude first clears every natural-sound button, so this path leaves
            // at most one of the two groups showing a selection.
            owner.Owner.DelayHearingUpdates(() =>
                {
                    foreach (var amplitureButton in owner.NaturalSounds.Buttons)
                    {
                        amplitureButton.Selected = false;
                    }
                    foreach (var amplitureButton in Buttons)
                    {
                        if (amplitureButton.Value == value)
                        {
                            // An already selected button is left as it is, so tapping it again
                            // neither resets the amplitude nor rewrites the instruments. For
                            // example, with Mild selected, tapping Mild only deselects the others.
                            if (!amplitureButton.Selected)
                            {
                                amplitureButton.Selected = true;
                                owner.Noise.Amplitude = amplitureButton.Amplitude;
                                if (writeToHI)
                                {
                                    var hearingInstruments = Mvx.GetSingleton<Model.IHearingModel>().CurrentHearingSystem.HearingInstruments;
                                    foreach (var hi in hearingInstruments)
                                    {
                                        //setting unified value off
                                        hi.GetSelectedProgram().SetCurrentFeatureValueForFeatureWithName("Tsg.NaturalSound.Unified", "Off", false);
                                        // The value name itself, for example Moderate, is written
                                        // as the feature value. Only this second call passes true
                                        // as its last argument.
                                        hi.GetSelectedProgram().SetCurrentFeatureValueForFeatureWithName("Tsg.AmplitudeModulationAttenuation", value, true);
                                    }
                                }
                            }
                        }
                        else
                        {
                            amplitureButton.Selected = false;
                        }
                    }
                    // The labels change only when some button ends up selected. If value matched
                    // no button, every button is now unselected and the labels keep their previous
                    // text.
                    var selectedButton = Buttons.FirstOrDefault(a => a.Selected);
                    if (selectedButton != null)
                    {
                        owner.AmplitudeLabel.NormalColor = GNColor.WhiteColor;
                        owner.SoundsLabel.NormalColor = SharedThemeManager.DarkTheme.FontStyles.BodyLeft.TextColor;

                        owner.SelectedFeatureLabel.Text = new StringsIds("TsgFrequencyModulationPitchLabel");
                        // In on/off mode the value label is cleared with an empty StringsIds.
                        // Otherwise it shows the title for the value when the shared title map
                        // contains that value.
                        if (OnOffMode)
                        {
                            owner.SelectedFeatureValueLabel.Text = new StringsIds();
                        }
                        else
                        {
                            if (TSGCommonViewModel.AmplitudeModulationValueToTitle.ContainsKey(selectedButton.Value)) owner.SelectedFeatureValueLabel.Text = TSGCommonViewModel.AmplitudeModulationValueToTitle[selectedButton.Value];
                        }
                    }
                });
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                // Propagates only on a real change. Buttons created later take the current flag
                // from the enabled field in CreateAmplitudeButton.
                if (SetProperty(ref enabled, value))
                {
                    foreach (var button in buttons)
                    {
                        button.Enabled = value;
                    }
                }
            }
        }

        /// <summary>
        /// unifiedValue is the value name, such as Off or Mild, and the click command captures it,
        /// so each button reports its own name to both SelectedButton and the tracker.
        /// </summary>
        private TSGAmplitudeButtonViewModel CreateAmplitudeButton(StringsIds title, float amplitude, string unifiedValue)
        {
            var programManager = Mvx.GetSingleton<ProgramManager>();
            return new TSGAmplitudeButtonViewModel
            {
                Title = title,
                DisabledColor = SharedThemeManager.DarkTheme.DividerSubtle,
                NormalColor = SharedThemeManager.DarkTheme.Brand,
                Enabled = enabled,
                Selected = false,
                Value = unifiedValue,
                Amplitude = amplitude,
                Click = new MvxCommand(() =>
                {
                    SelectedButton(unifiedValue);
                    // Runs on every click, including when SelectedButton returned early because
                    // Enabled is false. It records the program index, the environment ID and the
                    // value name.
                    _tracker.TSGEvent().SetSoundVariation((uint)programManager.GetCurrentSelectedProgramIndex().Value, programManager.GetCurrentSelectedEnvironmentID(), unifiedValue);
                })
            };
        }
    }
}
