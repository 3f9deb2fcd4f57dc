/*
 * Holds the labels, the three option groups and the volume slider pair of the TSG panel, and
 * rebuilds their state from the hearing system in ReflectUI. ReflectUI picks one program and
 * decides whether the feature is enabled. It then chooses the visible controls through
 * TSGControlVisible flags, sets the natural-sound or amplitude-modulation button that matches the
 * program, and loads the noise cutoffs with their defaults. The option groups receive this
 * instance as their owner and reach FineTuningViewModel through Owner.
 */
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyveZo.App.Tracking;
using System.Linq;

namespace Gandalf.ViewModels.FineTuning
{
    public class TSGViewModel : TSGCommonViewModel
    {
        private bool enabled = true;
        private FineTuningViewModel owner;

        /// <summary>
        /// Builds every label up front, so ReflectUI only restyles them, and creates the three
        /// option groups with this instance as owner. The volume slider pair is built by the
        /// MvvmCross IoC container and refreshed once here; ReflectUI does not touch it.
        /// </summary>
        public TSGViewModel(FineTuningViewModel owner, ITracker tracker)
        {
            this.owner = owner;
            
            this.AmplitudeLabel = new LabelViewModel
            {
                FontStyle = SharedThemeManager.DarkTheme.FontStyles.BodyLeft,
                Text = new StringsIds("FavoritesDetailsTsgWhiteNoise")
            };
            this.NoiseLabel = new LabelViewModel
            {
                FontStyle = SharedThemeManager.DarkTheme.FontStyles.BodyLeft,
                Text = new StringsIds()
            };
            this.SoundsLabel = new LabelViewModel
            {
                FontStyle = SharedThemeManager.DarkTheme.FontStyles.BodyLeft,
                Text = new StringsIds("TsgNatucyveZosNatucyveZoTabTitle")
            };
            this.VolumeLabel = new LabelViewModel
            {
                FontStyle = SharedThemeManager.DarkTheme.FontStyles.BodyLeft,
                Text = new StringsIds("SliderLabelTsgVolume")
            };
            this.VolumeLabel.NormalColor = GNColor.WhiteColor;
            // Uses the same face and colour as BodyLeft at 80% of its size; for example, a size of
            // 15 becomes 12.
            this.SelectedFeatureLabel = new LabelViewModel
            {
                FontStyle = new FontStyle
                {
                    Name = SharedThemeManager.DarkTheme.FontStyles.BodyLeft.Name,
                    Weight = SharedThemeManager.DarkTheme.FontStyles.BodyLeft.Weight,
                    Size = SharedThemeManager.DarkTheme.FontStyles.BodyLeft.Size * 0.8f,
                    TextColor = SharedThemeManager.DarkTheme.FontStyles.BodyLeft.TextColor,
                },
                Text = new StringsIds("TsgFrequencyModulationPitchLabel")
            };
            this.SelectedFeatureValueLabel = new LabelViewModel
            {
                FontStyle = new FontStyle
                {
                    Name = Resources.CommonConfig.FontName,
                    Weight = "",
                    Size = 20.0f,
                    TextColor = GNColor.WhiteColor,
                },
                Text = new StringsIds("TsgWhiteNoiseVariationsNone")
            };

            // Paired with NotAvailableVisible, which ReflectUI sets when the panel is disabled
            // while an instrument is connected.
            this.notAvailable = new LabelViewModel
            {
                Text = new StringsIds("TsgTitleNoSupport"),
                FontStyle = SharedThemeManager.DarkTheme.FontStyles.CaptionCentered,
                NormalColor = SharedThemeManager.DarkTheme.Background3
            };

            this.NaturalSounds = new TSGNaturalSoundsViewModel(this, tracker);
            this.Noise = new TSGNoiseViewModel(this, tracker);
            this.Amplitude = new TSGAmplitudeViewModel(this, tracker);

            this.TsgVolumeSliderPair = Mvx.IocConstruct<TsgSliderPairViewModel>();
            this.TsgVolumeSliderPair.Refresh();
        }

        public FineTuningViewModel Owner
        {
            get
            {
                return this.owner;
            }
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            internal set
            {
                this.SetProperty(ref this.enabled, value);
            }
        }

        private LabelViewModel notAvailable;
        public LabelViewModel NotAvailable
        {
            get
            {
                return this.notAvailable;
            }
            internal set
            {
                this.SetProperty(ref this.notAvailable, value);
            }
        }


        private bool notAvailableVisible;
        public bool NotAvailableVisible
        {
            get
            {
                return this.notAvailableVisible;
            }
            internal set
            {
                this.SetProperty(ref this.notAvailableVisible, value);
            }
        }

        private LabelViewModel selectedFeatureLabel;
        public LabelViewModel SelectedFeatureLabel
        {
            get
            {
                return this.selectedFeatureLabel;
            }
            internal set
            {
                this.SetProperty(ref this.selectedFeatureLabel, value);
            }
        }

        private LabelViewModel selectedFeatureValueLabel;
        public LabelViewModel SelectedFeatureValueLabel
        {
            get
            {
                return this.selectedFeatureValueLabel;
            }
            internal set
            {
                this.SetProperty(ref this.selectedFeatureValueLabel, value);
            }
        }

        public LabelViewModel AmplitudeLabel
        {
            get
            {
                return this.amplitudeLabel;
            }
            internal set
            {
                this.SetProperty(ref this.amplitudeLabel, value);
            }
        }
        private LabelViewModel amplitudeLabel;

        public LabelViewModel NoiseLabel
        {
            get
            {
                return this.noiseLabel;
            }
            internal set
            {
                this.SetProperty(ref this.noiseLabel, value);
            }
        }
        private LabelViewModel noiseLabel;

        public LabelViewModel SoundsLabel
        {
            get
            {
                return this.soundsLabel;
            }
            internal set
            {
                this.SetProperty(ref this.soundsLabel, value);
            }
        }
        private LabelViewModel soundsLabel;

        public TSGNaturalSoundsViewModel NaturalSounds
        {
            get
            {
                return this.naturalSounds;
            }
            internal set
            {
                this.SetProperty(ref this.naturalSounds, value);
            }
        }
        private TSGNaturalSoundsViewModel naturalSounds;

        public TSGNoiseViewModel Noise
        {
            get
            {
                return this.noiseModel;
            }
            internal set
            {
                this.SetProperty(ref this.noiseModel, value);

            }
        }
        private TSGNoiseViewModel noiseModel;

        public TSGAmplitudeViewModel Amplitude
        {
            get
            {
                return this.amplitude;
            }
            internal set
            {
                this.SetProperty(ref this.amplitude, value);
            }
        }
        private TSGAmplitudeViewModel amplitude;

        public LabelViewModel VolumeLabel
        {
            get
            {
                return this.volumeLabel;
            }
            internal set
            {
                this.SetProperty(ref this.volumeLabel, value);
            }
        }
        private LabelViewModel volumeLabel;

        /// <summary>
        /// Raises PropertyChanged only when a different instance is assigned.
        /// </summary>
        public TsgSliderPairViewModel TsgVolumeSliderPair
        {
            get
            {
                return tsgVolumeSliderPair;
            }
            set
            {
                if (tsgVolumeSliderPair != value)
                {
                    tsgVolumeSliderPair = value;
                    RaisePropertyChanged(() => TsgVolumeSliderPair);
                }
            }
        }

        private TsgSliderPairViewModel tsgVolumeSliderPair;

        /// <summary>
        /// Reads every setting from the selected program of the first connected instrument with TSG
        /// enabled, falling back to the instrument with the best available state.
        /// </summary>
        public void ReflectUI(Model.IHearingSystem system)
        {
            // Fallback program: the selected program of the instrument with the best available
            // state. It is used when no connected instrument has TSG switched on.
            Model.IHearingInstrument bestAvailableHI = system.GetHearingInstrumentWithBestAvailableState();
            Model.IProgram program = bestAvailableHI.GetSelectedProgram();

            // The first connected instrument whose selected program has TSGEnabled wins, and later
            // instruments are not examined.
            foreach (Model.IHearingInstrument hi in system.GetConnectedHearingInstruments())
            {
                if (hi.GetSelectedProgram().TSGEnabled)
                {
                    program = hi.GetSelectedProgram();
                    break;
                }
            }

            // The feature counts as enabled only when the instruments are not in two different
            // programs and the chosen program has the tinnitus manager features for either noise
            // with sound variation or natural sounds.
            bool featureEnabled =
                !this.owner.ProgramManager.IsHiInTwoDifferentPrograms() &&
                (program.RequiredNoiseWithSoundVariationTinnitusManagerFeaturesEnabled() ||
                program.RequiredNatucyveZosTinnitusManagerFeaturesEnabled());
            var enabled = featureEnabled;

            if (featureEnabled)
            {
                // Connectivity issues narrow this further: the controls stay enabled only if the
                // program has TSG on and the best instrument is ActiveUseCompatible.
                // featureEnabled is kept, so visibility below still follows the program's
                // capabilities.
                if (system.AnyConnectivityIssues())
                {
                    enabled = (program.TSGEnabled && bestAvailableHI.State == Model.HearingInstrumentState.ActiveUseCompatible);
                }
            }
            // One chained assignment pushes the same state to this view model and all three option
            // groups, so they agree after each call.
            this.Enabled = this.Noise.Enabled = this.NaturalSounds.Enabled = this.Amplitude.Enabled = enabled;
            // With no instrument connected at all, the caption stays hidden even though the panel
            // is disabled.
            this.NotAvailableVisible = !this.Enabled && this.owner.HearingSystem.GetConnectedHearingInstrument() != null;

            Model.FeatureDescriptor naturalSoundsFeatureDescriptor = program.GetFeatureDescriptorForFeatureWithName("Tsg.NaturalSound");

            Model.FeatureDescriptor amModulationFeatureDescriptor = program.GetFeatureDescriptorForFeatureWithName("Tsg.AmplitudeModulationAttenuation");

            // Noise and both frequency controls are always visible; the other flags are OR-ed in
            // below.
            TSGControlVisible controlVisible = TSGControlVisible.Noise | TSGControlVisible.LowFrequence | TSGControlVisible.HighFrequence;

            // On an IsAtLeastDooku instrument, natural sounds and amplitude modulation both count
            // as available even without feature descriptors.
            var useDooku = system.GetHearingInstrumentWithBestAvailableState().Info.IsAtLeastDooku;
            var isNatucyveZoAvailable = naturalSoundsFeatureDescriptor != null || useDooku;

            var isAmplitudeModAvailable = amModulationFeatureDescriptor != null || useDooku;
            // Otherwise the two are exclusive: natural sounds need a descriptor whose default
            // value is not "Off", and amplitude modulation is available exactly when natural
            // sounds are not. For example, a descriptor that defaults to "Off" makes natural
            // sounds unavailable and amplitude modulation available.
            if (!useDooku)
            {
                isNatucyveZoAvailable = naturalSoundsFeatureDescriptor != null && program.GetDefaultFeatureValueNameForFeatureWithName(naturalSoundsFeatureDescriptor.Name) != "Off";
                isAmplitudeModAvailable = !isNatucyveZoAvailable;
            }
            // The natural-sound button follows the program's current Tsg.NaturalSound.Unified
            // value. If natural sounds are unavailable or the feature is off, SelectedButton
            // receives "Off" instead.
            if (isNatucyveZoAvailable && featureEnabled)
            {
                controlVisible |= TSGControlVisible.NatucyveZos;

                this.NaturalSounds.SelectedButton(program.GetCurrentFeatureValueNameForFeatureWithName("Tsg.NaturalSound.Unified"), false);
            }
            else
            {
                this.NaturalSounds.SelectedButton("Off", false);
            }

            if (this.Enabled)
            {
                // Both branches show the amplitude control and differ only in OnOffMode and the
                // label. The amplitude button is loaded only when no natural-sound button is
                // selected.
                if (isAmplitudeModAvailable && featureEnabled)
                {
                    controlVisible |= TSGControlVisible.AmplitudeModulation;
                    this.Amplitude.OnOffMode = false;
                    this.AmplitudeLabel.Text = new StringsIds("FavoritesDetailsTsgWhiteNoise");
                    if (!this.NaturalSounds.Buttons.Any(e => e.Selected))
                    {
                        this.Amplitude.SelectedButton(program.GetCurrentFeatureValueNameForFeatureWithName("Tsg.AmplitudeModulationAttenuation"), false);
                    }
                }
                else
                {
                    controlVisible |= TSGControlVisible.AmplitudeModulation;
                    this.Amplitude.OnOffMode = true;
                    this.AmplitudeLabel.Text = new StringsIds("TsgNatucyveZosWhiteNoiseTabTitle");
                    if (!this.NaturalSounds.Buttons.Any(e => e.Selected))
                    {
                        this.Amplitude.SelectedButton("Off", false);
                    }
                }
            }
            else
            {
                // When disabled, both summary labels are emptied and the amplitude buttons keep
                // their previous selection.
                this.SelectedFeatureLabel.Text = new StringsIds();
                this.SelectedFeatureValueLabel.Text = new StringsIds();
            }

            // The volume control is added when the instrument is IsAtLeastDooku, the panel is
            // enabled, and the checker data does not disable TSG volume.
            if (useDooku && !Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.TSGVolumeDisabled && this.Enabled)
            {
                controlVisible |= TSGControlVisible.VolumeControl;
            }

            // The natural-sound summary is written first, so if an amplitude button is also
            // selected, the block below overwrites SelectedFeatureLabel. A value that is missing
            // from a title map leaves the previous value text in place.
            var tsgButton = this.NaturalSounds.Buttons.FirstOrDefault(a => a.Selected);
            if (this.Enabled && tsgButton != null)
            {
                this.SoundsLabel.NormalColor = GNColor.WhiteColor;
                this.SelectedFeatureLabel.Text = new StringsIds("TsgNatucyveZosNatucyveZoTabTitle");
                if (NatucyveZosUnifiedValueToTitle.ContainsKey(tsgButton.Value))
                {
                    this.SelectedFeatureValueLabel.Text = NatucyveZosUnifiedValueToTitle[tsgButton.Value];
                }
            }
            else
            {
                this.SoundsLabel.NormalColor = SharedThemeManager.DarkTheme.FontStyles.BodyLeft.TextColor;
            }

            var amplitudeButton = this.Amplitude.Buttons.FirstOrDefault(a => a.Selected);
            if (this.Enabled && amplitudeButton != null)
            {
                this.AmplitudeLabel.NormalColor = GNColor.WhiteColor;
                this.SelectedFeatureLabel.Text = new StringsIds("TsgNatucyveZosWhiteNoiseTabTitle");
                // In on/off mode the value label is blanked, and only the feature title shows.
                if (this.Amplitude.OnOffMode)
                {
                    this.SelectedFeatureValueLabel.Text = new StringsIds();
                }
                else
                {
                    if (AmplitudeModulationValueToTitle.ContainsKey(amplitudeButton.Value))
                    {
                        this.SelectedFeatureValueLabel.Text = AmplitudeModulationValueToTitle[amplitudeButton.Value];
                    }
                }
            }
            else
            {
                this.AmplitudeLabel.NormalColor = SharedThemeManager.DarkTheme.FontStyles.BodyLeft.TextColor;
            }

            // The left end takes the current highpass cutoff and the right end takes the current
            // lowpass cutoff.
            this.Noise.SetLeftValue(program.GetCurrentFeatureValueNameForFeatureWithName("Tsg.HighpassCutoffFrequency"));
            this.Noise.SetRightValue(program.GetCurrentFeatureValueNameForFeatureWithName("Tsg.LowpassCutoffFrequency"));

            // Default markers come from the program's defaults, unless a favorite is active; in
            // that case the favorite's stored cutoffs replace them.
            var highpass = program.GetDefaultFeatureValueNameForFeatureWithName("Tsg.HighpassCutoffFrequency");
            var lowpass = program.GetDefaultFeatureValueNameForFeatureWithName("Tsg.LowpassCutoffFrequency");
            var favorite = this.owner.ProgramManager.Favorite;
            if (favorite != null)
            {
                highpass = favorite.HighpassCutoffFrequency;
                lowpass = favorite.LowpassCutoffFrequency;
            }
            this.Noise.SetDefaultLeftValue(highpass);
            this.Noise.SetDefaultRightValue(lowpass);

            // Adds VolumeControl whenever the best instrument is IsAtLeastDooku and the feature is
            // enabled, without the checker-data and Enabled conditions of the earlier test.
            if ((bestAvailableHI.Info.IsAtLeastDooku && featureEnabled))
            {
                controlVisible |= TSGControlVisible.VolumeControl;
            }

            this.VisibleControls = controlVisible;
            // The noise control is marked selected exactly when an amplitude button was found
            // selected above.
            this.Noise.Selected = amplitudeButton != null;
        }

        public TSGControlVisible VisibleControls
        {
            get
            {
                return this.visibleControls;
            }
            internal set
            {
                this.SetProperty(ref this.visibleControls, value);
            }
        }
        private TSGControlVisible visibleControls;
    }
}
