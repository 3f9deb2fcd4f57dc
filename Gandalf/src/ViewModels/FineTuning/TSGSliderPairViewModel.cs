using Gandalf.Home;
using Gandalf.Managers.VolumeManager;
using Model;

namespace Gandalf.ViewModels.FineTuning
{
    //TSG Slider Pair
    //Goal: Volume control that has disabled state. DeviceSliderPairViewModel/MuteSliderViewModel/SliderViewModel are already tied into real time location tracking and HA, making it hard to alter its behavior.

    public class TsgSliderPairViewModel : DeviceSliderPairViewModel
    {
        /// <summary>
        /// Both sliders start disabled and restyled; the base class still does the device wiring.
        /// </summary>
        public TsgSliderPairViewModel(IVolumeManager volumeManager) :
            base(volumeManager)
        {
            ApplyStyle(TopSlider);
            ApplyStyle(BottomSlider);
        }

        internal override bool IsTSGSlider => true;

        private void ApplyStyle(MuteSliderViewModel slider)
        {
            slider.Enabled = false;
            slider.MutedIconHidden = false;
            slider.MutedIcon = "icon_mute_outlined_s";
            slider.MutedTint = SharedThemeManager.DarkTheme.Element;
            slider.UnmutedIcon = "icon_mute_filled_s";
            slider.UnmuteTint = SharedThemeManager.DarkTheme.Brand;
            ApplyStyle(slider.Slider);
        }

        private void ApplyStyle(SliderViewModel slider)
        {
            slider.BackgroundColor = SharedThemeManager.DarkTheme.SliderTrack;
            slider.DisabledColor = SharedThemeManager.DarkTheme.SliderTrack;
            slider.HighlightedColor = SharedThemeManager.DarkTheme.Brand;
            slider.ThumbColor = SharedThemeManager.DarkTheme.Brand;
            // For example, with no device control the slider shows 0.2 while live transitions aim
            // for 0.7.
            slider.Value = 0.2f; //this is used for non-device control modes
            slider.DefaultValues = new[] { 0.7f }; //this is only used for live transitions; it is not triggered when assigning a single value
        }

        /// <summary>
        /// Returns true only when both instruments are in use, on the same program index, and
        /// differ in TSGEnabled, so one side is muted.
        /// </summary>
        private bool ShouldSplit()
        {
            //if we are viewing left/right at the same time, but not configured for dual vc (by program)
            if (ProgramManager.IsInTwoDifferentProgramsOrMixIns(deviceSlider: false))
            {
                return false;
            }

            var leftHI = HearingSystem.HILeft;
            var rightHI = HearingSystem.HIRight;
            if (leftHI.IsInUse && rightHI.IsInUse)
            {
                var leftProgram = leftHI.GetSelectedProgram();
                var rightProgram = rightHI.GetSelectedProgram();

                // Different program indexes, or equal TSG states, keep the sliders joined.
                if (leftProgram.Index != rightProgram.Index || leftProgram.TSGEnabled == rightProgram.TSGEnabled)
                {
                    return false; //not different features or muting
                }
                return true;
            }
            return false;
        }
        public void Refresh()
        {
          base.AdjustVolumes(ShouldSplit());
        }
    }
}
