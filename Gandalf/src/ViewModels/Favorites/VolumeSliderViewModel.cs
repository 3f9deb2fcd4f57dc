/*
 * Drives the left and right volume sliders shown in a favorite's details, for either microphone
 * volume or accessory volume. PrepareMicrophoneSliders and PrepareDeviceSliders read default
 * volumes from ProgramManager's left and right instruments and the favorite's stored volumes. They
 * hand these to PrepareSliders, which turns them into slider positions and number labels and shows
 * or hides each side by hearing system configuration. PrepareDeviceSliders also decides whether
 * the whole section is hidden and picks the header text from the accessory type. ProgramManager is
 * fetched as an Mvx singleton on every call, so it must be registered first.
 */
using System.Globalization;

using MvvmCross.Core.ViewModels;
using Model;
using Gandalf.Utils;
using Gandalf.Favorites;
using MvvmCross.Platform;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.FineTuning;
using Gandalf.Classes;
using System.Linq.Expressions;

namespace Gandalf.ViewModels.Favorites
{
    public class VolumeSliderViewModel : MvxViewModel
    {
        public byte MinAttenuation => 1;

        /// <summary>
        /// MaxAttenuation is the divisor that scales a volume into a slider position in
        /// GenerateVolumeValue.
        /// </summary>
        public byte MaxAttenuation => HearingGlobals.MaxAttenuation;

        private bool hidden;

        private AdvancedFeatureSliderViewModel leftVolumeSlider;


        /// <summary>
        /// Raises a change notification only when a different slider instance is assigned. Unlike
        /// RightVolumeSlider, this setter is public.
        /// </summary>
        public AdvancedFeatureSliderViewModel LeftVolumeSlider
        {
            get { return leftVolumeSlider; }
            set
            {
                if (leftVolumeSlider != value)
                {
                    leftVolumeSlider = value;
                    RaisePropertyChanged(() => LeftVolumeSlider);
                }
            }
        }

        private AdvancedFeatureSliderViewModel rightVolumeSlider;


        public AdvancedFeatureSliderViewModel RightVolumeSlider
        {
            get { return rightVolumeSlider; }
            private set
            {
                if (value != rightVolumeSlider)
                {
                    rightVolumeSlider = value;
                    RaisePropertyChanged(() => RightVolumeSlider);
                }
            }
        }

        /// <summary>
        /// Default header text. PrepareMicrophoneSliders sets the same key again, while
        /// PrepareDeviceSliders replaces it by accessory type.
        /// </summary>
        public LabelViewModel VolumeSectionHeaderText { get; set; } = new LabelViewModel() { Text = new StringsIds("HomeSliderLabelSurroundingsVolume"), FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter };

        public VolumeSliderViewModel()
        {
            // These dark-theme title labels last only until PrepareSliders runs, which replaces
            // both with light-theme labels that use the same text keys.
            LeftVolumeSlider = new AdvancedFeatureSliderViewModel() { TitleLabel = new LabelViewModel() { Text = new StringsIds("FavoriteDetailsSummaryVolumeLabelLeft"), FontStyle = SharedThemeManager.DarkTheme.FontStyles.BodyLeft } };
            RightVolumeSlider = new AdvancedFeatureSliderViewModel() { TitleLabel = new LabelViewModel() { Text = new StringsIds("FavoriteDetailsSummaryVolumeLabelRight"), FontStyle = SharedThemeManager.DarkTheme.FontStyles.BodyLeft } };
            ApplyColorsOnSlider(LeftVolumeSlider);
            ApplyColorsOnSlider(RightVolumeSlider);

        }
        /// <summary>
        /// Repeats the light-theme colors that the slider's own constructor already applies, and
        /// also sets DisabledColor, which that constructor leaves alone.
        /// </summary>
        public void ApplyColorsOnSlider(AdvancedFeatureSliderViewModel sliderModel)
        {
            sliderModel.AdvFeatureSlider.ThumbColor = SharedThemeManager.LightTheme.Element;
            sliderModel.AdvFeatureSlider.DisabledColor = SharedThemeManager.LightTheme.Element;
            sliderModel.AdvFeatureSlider.BackgroundColor = SharedThemeManager.LightTheme.Divider;
            sliderModel.AdvFeatureSlider.HighlightedColor = SharedThemeManager.LightTheme.Element;
            sliderModel.AdvFeatureSlider.StrokeColor = SharedThemeManager.LightTheme.Element;
            sliderModel.AdvFeatureSlider.ShadowColor = GNColor.Empty;
        }
        /// <summary>
        /// Hides the whole volume section. Only PrepareDeviceSliders sets it, so for microphone
        /// sliders it keeps its last value.
        /// </summary>
        public bool Hidden
        {
            get { return hidden; }
            set
            {
                SetProperty(ref hidden, value);
            }
        }

        /// <summary>
        /// Looks up the favorite's program through ProgramManager.GetProgramFromHI using the
        /// favorite's program index.
        /// </summary>
        private IProgram GetProgramForFavorite(Favorite fav)
        {
            return Mvx.GetSingleton<ProgramManager>()
                .GetProgramFromHI((ProgramIndex)fav.ProgramIndex);
        }

        #region Prepare Sliders
        /// <summary>
        /// A muted volume maps to 0, both as the slider position and as the displayed number.
        /// </summary>
        private const int MutedValue = 0;
        public void PrepareMicrophoneSliders(Favorite favorite)
        {
            var programManager = Mvx.GetSingleton<ProgramManager>();

            IProgram leftBaseProgram = GetProgramForFavorite(favorite);
            // Defaults come from each side's instrument, while the current values come from the
            // favorite.
            Volume DefaultMicrophoneLeft = programManager.hiLeft.DefaultMicrophoneVolume;
            Volume DefaultMicrophoneRight = programManager.hiRight.DefaultMicrophoneVolume;

            Volume MicrophoneLeft = favorite.MicrophoneVolumeLeft;
            Volume MicrophoneRight = favorite.MicrophoneVolumeRight;

            VolumeSectionHeaderText.Text = new StringsIds("HomeSliderLabelSurroundingsVolume");
            PrepareSliders(DefaultMicrophoneLeft, DefaultMicrophoneRight, MicrophoneLeft, MicrophoneRight);
        }

        public void PrepareDeviceSliders(Favorite favorite)
        {
            var programManager = Mvx.GetSingleton<ProgramManager>();

            // Each side's program for the favorite's index. Either may be null and is then ignored
            // in the checks below.
            IProgram leftBaseProgram = programManager.hiLeft.GetProgramForIndex((ProgramIndex)favorite.ProgramIndex);
            IProgram rightBaseProgram = programManager.hiRight.GetProgramForIndex((ProgramIndex)favorite.ProgramIndex);

            //flags
            bool hasAnyDevice = false;
            bool hasAnyCoil = false;
            // TCoil doubles as the starting type, and the right side is only examined while type
            // is still TCoil. Example: if the left has a MiniTek device, type becomes MiniTek and
            // the right program is skipped, so hasAnyCoil reflects the left side only. If the left
            // has no device, the right side decides both the type and the coil flag.
            ProgramAccessoryType type = ProgramAccessoryType.TCoil;

            if (leftBaseProgram != null && leftBaseProgram.HasDevice)
            {
                type = leftBaseProgram.AccessoryType;
                hasAnyDevice = true;
                if (leftBaseProgram.TSGEnabled)
                {
                    hasAnyCoil = true;
                }
            }

            if (rightBaseProgram != null && type==ProgramAccessoryType.TCoil && rightBaseProgram.HasDevice)
            {
                  type = rightBaseProgram.AccessoryType;
              
                hasAnyDevice = true;
                if (rightBaseProgram.TSGEnabled)
                {
                    hasAnyCoil = true;
                }
            }
            

            // With no device on either side, the whole section is hidden and the sliders are left
            // untouched.
            if (hasAnyDevice)
            {
                Hidden = false;
                // Despite the microphone names, these locals hold the instruments' default device
                // volumes and the favorite's device volumes.
                Volume DefaultMicrophoneLeft = programManager.hiLeft.DefaultDeviceVolume;
                Volume DefaultMicrophoneRight = programManager.hiRight.DefaultDeviceVolume;
                Volume MicrophoneLeft = favorite.DeviceVolumeLeft;
                Volume MicrophoneRight = favorite.DeviceVolumeRight;

                PrepareSliders(DefaultMicrophoneLeft, DefaultMicrophoneRight, MicrophoneLeft, MicrophoneRight);

                // SpeechBooster and DigitalMicroRoger share a header. TCoil and any unlisted type
                // fall to default, which picks the TSG label when an examined program had TSG
                // enabled.
                switch (type)
                {
                    case ProgramAccessoryType.StreamerPro:
                        VolumeSectionHeaderText.Text = new StringsIds("HomeSliderStreamer1Gen");
                        break;
                    case ProgramAccessoryType.MiniTek:
                        VolumeSectionHeaderText.Text = new StringsIds("HomeSliderStreamer2Gen");
                        break;
                    case ProgramAccessoryType.DFMClip:
                        VolumeSectionHeaderText.Text = new StringsIds("HomeSliderMic2Gen");
                        break;
                    case ProgramAccessoryType.SpeechBooster:
                        VolumeSectionHeaderText.Text = new StringsIds("HomeSliderMic3Gen");
                        break;
                    case ProgramAccessoryType.DFMBlueClip:
                        VolumeSectionHeaderText.Text = new StringsIds("HomeSliderMic1Gen");
                        break;
                    case ProgramAccessoryType.DigitalMicroRoger:
                        VolumeSectionHeaderText.Text = new StringsIds("HomeSliderMic3Gen");
                        break;
                    default:
                        VolumeSectionHeaderText.Text = hasAnyCoil ? new StringsIds("SliderLabelTsgVolume") : new StringsIds("HomeSliderLabelTCoilVolume");
                        break;
                }

                //hide left
                if(!LeftVolumeSlider.Hidden && leftBaseProgram != null && !leftBaseProgram.HasDevice)
                {
                    // This is reached after PrepareSliders set visibility from the configuration,
                    // so a side whose program exists but has no device is hidden on top of that. A
                    // null program leaves the configured visibility as it is.
                    LeftVolumeSlider.Hidden = true;
                }

                //hide right
                if (!RightVolumeSlider.Hidden && rightBaseProgram != null && !rightBaseProgram.HasDevice)
                {
                    RightVolumeSlider.Hidden = true;
                }

            }
            else
            {
                Hidden = true;
            }
        }

        /// <summary>
        /// Writes both sides the same way: default marker, current position, a new value label and
        /// a new light-theme title label. It then sets each side's visibility from the hearing
        /// system configuration, overriding whatever Hidden state the sliders had.
        /// </summary>
        private void PrepareSliders(Volume DefaultMicrophoneLeft, Volume DefaultMicrophoneRight, Volume MicrophoneLeft, Volume MicrophoneRight)
        {
            var programManager = Mvx.GetSingleton<ProgramManager>();
            // set the default volume slider position (for when we have the 0-dB icon showing
            float DefaultValueLeft = GenerateVolumeValue(DefaultMicrophoneLeft);
            float DefaultValueRight = GenerateVolumeValue(DefaultMicrophoneRight);

            // configure the advanced feature slider for the microphone volume
            LeftVolumeSlider.AdvFeatureSlider.DefaultValue = DefaultValueLeft;
            // DefaultValues carries the same default as a one-element array.
            LeftVolumeSlider.AdvFeatureSlider.DefaultValues = new float[] { DefaultValueLeft };
            LeftVolumeSlider.AdvFeatureSlider.Value = GenerateVolumeValue(MicrophoneLeft);
            LeftVolumeSlider.FeatureValue = new LabelViewModel()
            {
                Text = new StringsIds(UITestIDs.VolumeLeft, GenerateVolumeLabel(MicrophoneLeft)),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter
            };
            LeftVolumeSlider.TitleLabel = new LabelViewModel()
            {
                Text = new StringsIds("FavoriteDetailsSummaryVolumeLabelLeft"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter
            };

            RightVolumeSlider.AdvFeatureSlider.DefaultValue = DefaultValueRight;
            RightVolumeSlider.AdvFeatureSlider.DefaultValues = new float[] { DefaultValueRight };
            RightVolumeSlider.AdvFeatureSlider.Value = GenerateVolumeValue(MicrophoneRight);
            RightVolumeSlider.FeatureValue = new LabelViewModel()
            {
                Text = new StringsIds(UITestIDs.VolumeRight, GenerateVolumeLabel(MicrophoneRight)),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter
            };
            RightVolumeSlider.TitleLabel = new LabelViewModel()
            {
                Text = new StringsIds("FavoriteDetailsSummaryVolumeLabelRight"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter
            };
            // A left-only or right-only system hides the other side, and None hides both. An
            // unlisted configuration keeps the sliders' previous visibility.
            switch (programManager.hearingSystem.GetHearingSystemConfiguration())
            {

                case HearingSystemConfiguration.Both:
                    RightVolumeSlider.Hidden = false;
                    LeftVolumeSlider.Hidden = false;
                    break;
                case HearingSystemConfiguration.Left:
                    RightVolumeSlider.Hidden = true;
                    LeftVolumeSlider.Hidden = false;
                    break;

                case HearingSystemConfiguration.Right:
                    RightVolumeSlider.Hidden = false;
                    LeftVolumeSlider.Hidden = true;
                    break;

                case HearingSystemConfiguration.None:
                    RightVolumeSlider.Hidden = true;
                    LeftVolumeSlider.Hidden = true;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Example: if MaxAttenuation were 20, an unmuted CurrentVolume of 10 gives 10 / 20 = 0.5.
        /// The float casts keep the division from truncating to 0, as integer division would.
        /// </summary>
        private float GenerateVolumeValue(Volume microphoneVolume)
        {
            if (microphoneVolume.Muted)
            {
                return MutedValue;
            }
            else
            {
                return (float)microphoneVolume.CurrentVolume / (float)MaxAttenuation;
            }
        }

        /// <summary>
        /// The shown number comes from mapping the slider position through
        /// VolumeMapper.FromSliderToUi, not from the raw volume. A muted volume always shows 0.
        /// </summary>
        private string GenerateVolumeLabel(Volume microphoneVolume)
        {
            int vol;
            if (microphoneVolume.Muted)
            {
                vol = MutedValue;
            }
            else
            {
                vol = VolumeMapper.FromSliderToUi(GenerateVolumeValue(microphoneVolume));
            }

            // Invariant culture keeps the number's formatting independent of the device locale.
            return string.Format(CultureInfo.InvariantCulture, "{0}", vol);
        }
        #endregion

    }
}
