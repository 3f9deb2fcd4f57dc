/*
 * Connects a pair of mute sliders to microphone volume and mute. The top slider drives the right
 * side; the bottom slider drives the left side while split and both sides otherwise. Each handler
 * runs inside DelayHearingUpdates and first calls the base handler. It then writes volume or mute
 * through base-class setters, updates the home view model's card model and card visibility, and
 * records a tracking event with the current environment, program index and favorite state. Slider
 * positions become device bytes as 1 + value * 254, so 0 maps to 1 and 1 maps to 255.
 */
using System;
using Gandalf.Managers.VolumeManager;
using Gandalf.Utils;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.Home
{
  public class VolumeSliderPairViewModel : SliderPairViewModel
  {
public VolumeSliderPairViewModel(IVolumeManager volumeManager, Gandalf.ViewModels.HomeViewModel owner)
      : base(volumeManager)
    {
      // Both sliders start disabled at 0.2, with a single default of 0.7 and the dark theme's mute
      // icons and colours.
      ApplyStyle(TopSlider);
      ApplyStyle(BottomSlider);

      // owner is assigned after styling, and every handler below uses it.
      this.owner = owner;
    }

    internal override bool IsVolumeSlider { get { return true; } }

    internal override bool IsTSGSlider { get { return false; } }

    internal override void DoTopMuteUnMuteCommand(bool muted)
    {
      DelayHearingUpdates(() =>
      {
      base.DoTopMuteUnMuteCommand(muted);
      TopSlider.Muted = muted;

      // The top slider controls the right side whether or not the pair is split.
      SetMicrophoneMuteRight(muted);

      this.owner.CardModel.VolumeAdjustedByUser();

      this.Tracker.MuteEvent().VolumeMuted("Right", muted, this.owner.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)this.owner.ProgramManager.GetCurrentSelectedProgramIndex().Value, this.owner.ProgramManager.IsInFavorite, "Volume", "SmartPhone");
      });
    }

    internal override void DoTopSliderChanged(float value)
    {
      DelayHearingUpdates(() =>
      {
      base.DoTopSliderChanged(value);
      // The previous UI value is read before the new volume is written, so the tracking event can
      // log both the old and the new value.
      int previousValueUI = VolumeMapper.FromVolumeToUi(GetMicrophoneVolumeRight());
      // For example, 0.5 gives 1 + 127 = 128. The float-to-byte cast truncates, so 0.2 gives 51.8,
      // which is stored as 51.
      SetMicrophoneVolumeRight((byte)(1f + value * 254F));
      int valueUI = VolumeMapper.FromSliderToUi(value);

      this.owner.CardModel.VolumeChangedByUser(new Classes.StringsIds(UITestIDs.VolumeChanged, VolumeMapper.FromSliderToUi(value).ToString()), false, true); 
      this.owner.CardModel.VolumeAdjustedByUser();
      // Cards are hidden while the slider is dragged in DoTopSliderChanging and shown again here
      // once the change is committed.
      this.owner.CardsVisible = true;
      Tracker.VolumeEvent().VolumeChanged("Right", previousValueUI, valueUI, owner.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)owner.ProgramManager.GetCurrentSelectedProgramIndex().Value, "Volume", owner.ProgramManager.IsInFavorite, "SmartPhone");
      });
    }

    internal override void DoTopSliderChanging(float value)
    {
      DelayHearingUpdates(() =>
      {
      base.DoTopSliderChanging(value);

      this.owner.CardModel.VolumeChangingByUser(new Classes.StringsIds(UITestIDs.VolumeChanging, VolumeMapper.FromSliderToUi(value).ToString()), false, true);
      this.owner.CardsVisible = false;
      });
    }

    internal override void DoBottomMuteUnMuteCommand(bool muted)
    {
      DelayHearingUpdates(() =>
      {
        base.DoBottomMuteUnMuteCommand(muted);
        BottomSlider.Muted = muted;
        // When split, mute goes to the left side only; when not split, the bottom slider mutes
        // both sides.
        if (IsSplit)
        {
          SetMicrophoneMuteLeft(muted);
          this.Tracker.MuteEvent().VolumeMuted("Left", muted, this.owner.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)this.owner.ProgramManager.GetCurrentSelectedProgramIndex().Value, this.owner.ProgramManager.IsInFavorite, "Volume", "SmartPhone");
        }
        else
        {
          SetMicrophoneMuteBoth(muted);
          this.Tracker.MuteEvent().VolumeMuted("Both", muted, this.owner.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)this.owner.ProgramManager.GetCurrentSelectedProgramIndex().Value, this.owner.ProgramManager.IsInFavorite, "Volume", "SmartPhone");
        }

       this.owner.CardModel.VolumeAdjustedByUser();
      });
    }

    internal override void DoBottomSliderChanging(float value)
    {
      DelayHearingUpdates(() =>
      {
    base.DoBottomSliderChanging(value);

     this.owner.CardModel.VolumeChangingByUser(new Classes.StringsIds(UITestIDs.VolumeChanging, VolumeMapper.FromSliderToUi(value).ToString()), IsSplit, false);
     this.owner.CardsVisible = false;
  
      });
    }

    internal override void DoBottomSliderChanged(float value)
    {
      DelayHearingUpdates(() =>
      {
        base.DoBottomSliderChanged(value);
        int valueUI = VolumeMapper.FromSliderToUi(value);
        if (IsSplit)
        {
          int previousValueUI = VolumeMapper.FromVolumeToUi(GetMicrophoneVolumeLeft());
          SetMicrophoneVolumeLeft((byte)(1F + value * 254F));
          Tracker.VolumeEvent().VolumeChanged("Left", previousValueUI, valueUI, owner.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)owner.ProgramManager.GetCurrentSelectedProgramIndex().Value, "Volume", owner.ProgramManager.IsInFavorite, "SmartPhone");
        }
        else
        {
          // The previous value is read from the left side even though both sides are about to be
          // set.
          int previousValueUI = VolumeMapper.FromVolumeToUi(GetMicrophoneVolumeLeft());
          SetMicrophoneVolumeBoth((byte)(1F  + value * 254F));
          Tracker.VolumeEvent().VolumeChanged("Both", previousValueUI, valueUI, owner.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)owner.ProgramManager.GetCurrentSelectedProgramIndex().Value, "Volume", owner.ProgramManager.IsInFavorite, "SmartPhone");
        }

        this.owner.CardModel.VolumeChangedByUser(new Classes.StringsIds(UITestIDs.VolumeChanged, VolumeMapper.FromSliderToUi(value).ToString()), IsSplit, false);
        this.owner.CardModel.VolumeAdjustedByUser();
        this.owner.CardsVisible = true;

      });
    }

    internal override void DoCollapseSplitCommand()
    {
      DelayHearingUpdates(() =>
      {
        // Volume work happens only when the pair is no longer split; the split tracking event
        // below is recorded in both states.
        if (!IsSplit)
        {
          // If either side is unmuted, both sides get the bottom slider's volume and are unmuted.
          // If both are muted, volume and mute are left as they are.
          if (!TopSlider.Muted || !BottomSlider.Muted)
          {
            // The bottom slider is leading in the dual sliders in favorite UI
            var bottomVolume = (byte)(1.5f + BottomSlider.Slider.Value * 254f);
            // Here the offset is 1.5, so the truncating cast rounds to the nearest byte: 0.2 gives
            // 52.3, stored as 52, and 0.5 gives 128.5, stored as 128.
            SetMicrophoneVolumeBoth(bottomVolume);

            TopSlider.Muted = BottomSlider.Muted = false;
          }

          this.owner.CardModel.VolumeAdjustedByUser();
        }
      
        Tracker.VolumeEvent().Split(IsSplit, owner.ProgramManager.GetCurrentSelectedEnvironmentID(), (int)owner.ProgramManager.GetCurrentSelectedProgramIndex().Value, "N/A", owner.ProgramManager.IsInFavorite, "SmartPhone");
      });
    }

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
      slider.Value = 0.2f;
      slider.DefaultValues = new float[] { 0.7f };
    }

    private Gandalf.ViewModels.HomeViewModel owner;
  }
}
